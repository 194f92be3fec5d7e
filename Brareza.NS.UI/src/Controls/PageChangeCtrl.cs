using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

using Brareza.NS.Utilities;



namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Use this control to notify the user if they leave the page
	/// when they have uncommited changes, including unsaved changes
	/// as well as unprocessed condition list mapping changes.
	/// </summary>
	[Guid("a66c5b3c-fb46-4ffb-aeaf-6e2dbb12ff10")]
	public class PageChangeCtrl : System.Web.UI.WebControls.WebControl
	{
		/// <summary>
		/// The client script reads and writes this hidden field; its value is "0" or "1".
		/// </summary>
		private const string dirtyHiddenFieldName = "PageChangeCtrl_Dirty";
		
		private bool dirty;
		private string message;

		[NonSerialized()]
		private BrarezaResourceManager m_resMgr;   //per-instance resource manager

		public PageChangeCtrl ()
		{
			// Initialize instance resource manager fields
			this.message = ResMgr.GetString("NavigationPrompt");
			dirty = false;
		}

		/// <summary>
		/// Gets/sets a boolean that indicates whether or not the page is dirty
		/// </summary>
		public bool Dirty
		{
			get {return dirty;}
			set {dirty = value;}
		}

		/// <summary>
		/// Gets/sets a string that indicates which message is to be
		/// displayed to the user to let them know that the page
		/// has pending changes.
		/// </summary>
		public string Message
		{
			get{return message;}
			set{message = value;}
		}

		/// <summary>
		/// OnPreRender method. This is where we perform the majority of this control's logic.
		/// The first section of the method determines whether or not the control is dirty.
		/// The second section of the method generates all of the client side code.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			// First, check to see if there's a value in the Form object for the dirty flag.
			// If there is one, we check to see if its a '1'.  If it's a 1, we need to set Dirty to true.
			if(this.Page.Request.Form[dirtyHiddenFieldName] != null)
			{
				// A posted "1" sets Dirty to true; a non-numeric value throws. A missing field
				// leaves the value set on the server.
				this.Dirty |= Convert.ToBoolean(Convert.ToInt32(Page.Request.Form[dirtyHiddenFieldName]));
			}

			// Once we know the "dirtyness" of the page, we can generate client side code
			// that will tell the user when they are leaving the page that has outstanding changes.
			Type type = MethodBase.GetCurrentMethod().ReflectedType;
			// All three blocks come from resources, and a missing or empty one throws an
			// InvalidOperationException.
			RenderScriptBlock(ResMgr, type.FullName);
			RenderScriptVarsBlock(ResMgr, type.FullName);
			RenderStartupScriptBlock(ResMgr, type.FullName);

			// we do a similar thing for the onSubmit function.
			this.Page.ClientScript.RegisterHiddenField(dirtyHiddenFieldName, Convert.ToInt32(this.Dirty).ToString());
			// Keyed by type name, so several instances on one page register a single submit hook.
			this.Page.ClientScript.RegisterOnSubmitStatement(typeof(PageChangeCtrl), type.FullName + "_Submit", "PageChangeCtrl_OnSubmit()");
			base.OnPreRender(e);
		}


		/// <summary>
		/// Render method.  This method has been overridden to make sure that the client
		/// side code doesn't get rendered outside of a form tag.  As we have already
		/// rendered (in OnPreRender) the necessary client side code, there is nothing to
		/// do within Render.
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			// as we've already done all of the writing to the writer (from OnPreRender),
			// there is nothing left to do here.  
			// This is here to make sure that the client side code does NOT get rendered outside
			// of the <form> tag.
		}


		/// <summary>
		/// Method to render the ScriptBlock section of the client side code.
		/// </summary>
		/// <param name="rm">an Brareza resource manager</param>
		/// <param name="typeName">the type name, used to identify the client side script blocks and variables.</param>
		protected void RenderScriptBlock(ResourceManager rm, string typeName)
		{
			// Here we take the non-localized string from the .resx file
			// as well as the name that is to be attached to this block of script
			string scriptName = typeName+"_Script";
			string script = rm.GetString("ScriptBlock_nonlocalized");

			// if there was nothing in the resource file...
			if(script == null || script.Length == 0)
			{
				throw new InvalidOperationException("Script resource not found");
			}

			// if is wasn't already registered, register the client script block.
			if(!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(PageChangeCtrl), scriptName))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(PageChangeCtrl), scriptName, script);
			}
		}

		/// <summary>
		/// Method to render the ScriptVars section of the client side code.
		/// </summary>
		/// <param name="rm">an Brareza resource manager</param>
		/// <param name="typeName">the type name, used to identify the client side script blocks and variables.</param>
		protected void RenderScriptVarsBlock(ResourceManager rm, string typeName)
		{
			// Here we take the non-localized string from the .resx file
			// as well as the name that is to be attached to this block of script
			string scriptVarsName = typeName+"_ScriptVars";
			string scriptVars = rm.GetString("ScriptVarsBlock_nonlocalized");

			// if there was nothing in the resource file...
			if(scriptVars == null || scriptVars.Length == 0)
			{
				throw new InvalidOperationException("ScriptVarsBlock resource not found");
			}

			// Format the values into the string.  Had to do another format (as our format in the script
			// is more complex than just '{0}'.
			scriptVars = string.Format(scriptVars, rm.GetString("SetDirtyError"), rm.GetString("GetDirtyError"), this.Message);

			// if is wasn't already registered, register the client script block.
			if(!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(PageChangeCtrl), scriptVarsName))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(PageChangeCtrl), scriptVarsName, scriptVars);
			}
		}

		/// <summary>
		/// Method to render the startupScriptBlock section of the client side code.
		/// </summary>
		/// <param name="rm">an Brareza resource manager</param>
		/// <param name="typeName">the type name, used to identify the client side script blocks and variables.</param>
		protected void RenderStartupScriptBlock(ResourceManager rm, string typeName)
		{
			// Here we take the non-localized string from the .resx file
			// as well as the name that is to be attached to this block of script
			string startupScriptName = typeName+"_StartupScriptBlock";
			string startupScriptBlock = rm.GetString("StartupScriptBlock_nonlocalized");

			if(startupScriptBlock == null || startupScriptBlock.Length == 0)
			{
				throw new InvalidOperationException("StartupScript resource not found");
			}

			// if is wasn't already registered, register the client script block.
			if(!this.Page.ClientScript.IsStartupScriptRegistered(typeof(PageChangeCtrl), startupScriptName))
			{
				this.Page.ClientScript.RegisterStartupScript(typeof(PageChangeCtrl), startupScriptName, startupScriptBlock);
			}
		}

		/// <summary>
		/// Property that (lazy initializes if necessary!!) retrieves the resource manager.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				lock (this)
				{
					if (m_resMgr == null)  //lazy initialization
						m_resMgr = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();
				}
				return m_resMgr;
			}
		}
	}
}
