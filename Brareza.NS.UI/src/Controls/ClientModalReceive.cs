using System;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This is the client component for use with the ClientModalWindow class.
	/// To use, instatiate, give it a name and add it to the page that you want:
	///
	/// brModalReceive_WIP = new ClientModalReceive();
	/// brModalReceive_WIP.ID = "brModalReceive_WIP";
	/// large_page_panel.Controls.Add(brModalReceive_WIP);
	///
	/// Finally, you need to tell it who should be called on OK:
	/// 
	/// brModalReceive_WIP.DialogReturnValue = mydialog;
	///
	/// ClientReturnHandler will be made available to the included page.
	/// </summary>
	[Guid("17a89457-af29-4b58-96eb-8d1097405e2a")]
	public class ClientModalReceive : WebControl, INamingContainer
	{
		#region Instance members
		private HtmlInputHidden		m_hiddenArgument;
		private HtmlInputHidden		m_hiddenReturnValue;
		private HtmlInputCheckBox	m_hiddenIsPostBack;
		private string m_includepath = "/Brareza/NS/includes/";
		#endregion

		#region Constructor, Page Event handlers

		// Do not serialize the resource manager.  ResMgr handles this on-demand.
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;


		/// <summary>
		/// The hidden fields are created in the constructor, so DialogReturnValue can be set before
		/// CreateChildControls runs. CreateChildControls only assigns their IDs and adds them.
		/// </summary>
		public ClientModalReceive()
		{
			m_hiddenArgument = new System.Web.UI.HtmlControls.HtmlInputHidden();
			m_hiddenReturnValue = new System.Web.UI.HtmlControls.HtmlInputHidden();
			m_hiddenIsPostBack = new System.Web.UI.HtmlControls.HtmlInputCheckBox();
			
		}

		protected override void OnLoad(EventArgs e)
		{
			// Make sure the child carrier controls are created
			EnsureChildControls();

			// This tells the client script whether the page was posted back, and it runs after
			// CreateChildControls has reset the value to false.
			m_hiddenIsPostBack.Checked = Page.IsPostBack;
	
			base.OnLoad(e);

		}
		protected override void OnPreRender( EventArgs e )
		{
			// The control's own type name is passed to RenderLoadScript.
			Type controlType = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType;
			RenderLoadScript(ResMgr, controlType.FullName);

			base.OnPreRender( e );
		}
		#endregion

		#region Load/save state
		/// <summary>
		/// The state is a two-element array: base view state, then the include path. This must
		/// match SaveViewState.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			if (savedState != null)
			{
				object[] myState = (object[])savedState;

				if (myState[0] != null)
					base.LoadViewState(myState[0]);
				if (myState[1] != null)
					m_includepath = (string)myState[1];
			}
		}
		protected override object SaveViewState()
		{
			object baseState = base.SaveViewState();
			string includepath = m_includepath;
			
			return new object [] {baseState, includepath};
		}
		#endregion

		#region rendering
		protected override void CreateChildControls()
		{
			// clear old controls
			this.Controls.Clear();

			base.CreateChildControls();

			// reuse the hiddenArgument because it persisted from last post back in the viewstate
			m_hiddenArgument.ID = "Argument";

			m_hiddenReturnValue.ID = "ReturnValue";
			m_hiddenIsPostBack.ID = "IsPostBack";
			m_hiddenIsPostBack.Style.Add("VISIBILITY", "hidden");
			m_hiddenIsPostBack.Checked = false;

			Controls.Add( m_hiddenArgument );
			Controls.Add( m_hiddenReturnValue );
			Controls.Add( m_hiddenIsPostBack );
			
			ChildControlsCreated = true;
		}
		
		private void RenderLoadScript(ResourceManager rm, string typeName)
		{
			try
			{
				string insert = "";
				// A trailing slash is ensured so that the script can append file names directly.
				// An empty path inserts nothing.
				if ( m_includepath.Length > 0 )
				{
					if ( !m_includepath.EndsWith("/") )
						insert = string.Format("{0}/", m_includepath);
					else
						insert = m_includepath;
				}

				// The LoadScript_nonlocalized template receives the ClientID as {0} and the
				// include path as {1}. The registration key includes UniqueID, so each instance on
				// a page registers its own script.
				string s = string.Format(rm.GetString("LoadScript_nonlocalized"), ClientID, insert);
				Page.ClientScript.RegisterClientScriptBlock( typeof(ClientModalReceive), this.UniqueID + "_LoadScript", s );
			}
			catch ( Exception e )
			{
				throw new BrireRenException("Failed to render the client side script to load the dialog arguments.", e );
			}
		}
		#endregion

		#region Public interface
		public string IncludePath
		{
			get{ return m_includepath; }
			set{m_includepath=value;}
		}

		public string DialogReturnValue
		{
			set
			{
				if ( m_hiddenReturnValue != null )
					m_hiddenReturnValue.Value = value;
			}
		}

		public string ClientReturnFunction
		{
			// These names match the functions that the load script defines per instance, keyed by
			// ClientID.
			get{ return string.Format("{0}_Return()", ClientID); }
		}
		public string ClientCancelFunction
		{
			get{ return string.Format("{0}_Cancel()", ClientID); }
		}
		#endregion

		#region Private Methods
		/// <SUMMARY>
		///		Encapsulates a read-only resource manager.
		/// </SUMMARY>
		private BrarezaResourceManager ResMgr
		{
			get 
			{
				lock(this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();
					}
					return m_resMgr;
				}
			}
		}
		#endregion
	}
}
