/*
 * Two ASP.NET web controls that build their browser markup and script from string resources
 * fetched through a resource manager created lazily on first use. The tree control writes a
 * formatted HTML template only when the browser reports IE with major version 5 or later. For
 * other browsers its own output is empty, and only its child controls render. The tree XML and the
 * selected node path go out as hidden form fields named from the control ID, and LoadViewState
 * reads them back from the posted form. The page-dirty control carries a current and a previous
 * dirty flag as hidden fields holding 0 or 1, reading them in OnLoad and writing them in
 * OnPreRender, and registers script blocks plus a submit statement.
 */
namespace Brareza.NS.UI.Controls
{
	using System;
	using System.ComponentModel;
	using System.Reflection;
	using System.Resources;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Xml;
	using System.Xml.Xsl;
	using Brareza.NS.Utilities;
	using Infragistics.WebUI.UltraWebNavigator;

	/// <summary>
	/// Tree view control that renders a client-side tree for capable browsers.
	/// </summary>
	[ToolboxData("<{0}:TreeViewCtrl runat=\"server\"></{0}:TreeViewCtrl>")]
	[Guid("bea45587-137a-4a80-9f4c-4edc26f101ed")]
	public class TreeViewCtrl : BaseTreeViewCtrl, INamingContainer
	{
		#region Member variables

		/// <summary>
		/// The setter passes this through AppendSeparator after trimming. SetClientTreeAttributes
		/// uses it as the third format argument of the tree template, and SetScriptSettings uses it
		/// as the only argument of the support script.
		/// </summary>
		private string m_behaviorPath;
		private string m_defaultStyle;
		private string m_expandedImageUrl;
		private string m_hoverStyle;
		private string m_imagePath;
		private string m_imageUrl;
		/// <summary>
		/// No setter in this class writes this field. It changes only in LoadViewState, from its
		/// view-state slot or from the posted SelectedItemKey field.
		/// </summary>
		private string m_selectedXPath;
		private string m_selectedStyle;
		private bool m_showLines;
		private bool m_showPluses;
		private bool m_useServerSideEvents;
		private string m_webService;
		/// <summary>
		/// Kept out of serialization and view state; ResMgr creates it again whenever it is null.
		/// </summary>
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;

		#endregion

		#region Construction

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TreeViewCtrl()
		{
			// String fields start empty rather than null because SetClientTreeAttributes calls
			// ToString on each collected value, and ToString on a null reference would throw.
			m_behaviorPath = "";
			m_defaultStyle = "";
			m_expandedImageUrl = "";
			m_hoverStyle = "";
			m_imagePath = "";
			m_imageUrl = "";
			m_selectedXPath = "";
			m_selectedStyle = "";
			// Both flags are booleans, so their string form is always True or False and never
			// empty. Their attributes are therefore always emitted.
			m_showPluses = true;
			m_showLines = true;
			m_useServerSideEvents = false;
			m_webService = "";
		}

		#endregion

		#region Design time properties

		[TreeViewCtrlCategory("Behavior"), Description("The URL to the directory where the client side behaviors (HTC files) are stored")]
		public string BehaviorPath
		{
			get
			{
				return m_behaviorPath;
			}
			set
			{
				// Trim runs before the separator step, so a null value throws
				// NullReferenceException here.
				m_behaviorPath = AppendSeparator(value.Trim());
			}
		}

		[Description("The default CSS style used for an unselected tree node.")]
		[TreeViewCtrlCategory("Appearance")]
		public string DefaultStyle
		{
			get
			{
				return m_defaultStyle;
			}
			set
			{
				m_defaultStyle = value;
			}
		}

		[Description("The URL to the tree node image used for an expanded node.")]
		[TreeViewCtrlCategory("Appearance")]
		public string ExpandedImageUrl
		{
			get
			{
				return m_expandedImageUrl;
			}
			set
			{
				m_expandedImageUrl = value;
			}
		}

		[Description("The CSS style used when the mouse hovers over an unselected node.")]
		[TreeViewCtrlCategory("Appearance")]
		public string HoverStyle
		{
			get
			{
				return m_hoverStyle;
			}
			set
			{
				m_hoverStyle = value;
			}
		}

		[TreeViewCtrlCategory("Appearance"), Description("The URL that images the tree view uses internally are downloaded from")]
		public override string ImagePath
		{
			get
			{
				return m_imagePath;
			}
			set
			{
				// The stored value becomes the systemImagesPath attribute of the client tree.
				m_imagePath = AppendSeparator(value.Trim());
			}
		}

		[Description("The URL to the tree node image used for unexpanded or childless nodes.")]
		[TreeViewCtrlCategory("Appearance")]
		public string ImageUrl
		{
			get
			{
				return m_imageUrl;
			}
			set
			{
				m_imageUrl = value;
			}
		}

		[Description("The CSS style used for a selected node.")]
		[TreeViewCtrlCategory("Appearance")]
		public string SelectedStyle
		{
			get
			{
				return m_selectedStyle;
			}
			set
			{
				m_selectedStyle = value;
			}
		}

		[TreeViewCtrlCategory("Appearance"), Description("Show lines between nodes in the tree indicating their structure.")]
		public bool ShowLines
		{
			get
			{
				return m_showLines;
			}
			set
			{
				m_showLines = value;
			}
		}

		[Description("Show boxed plusses and minusses next to nodes in the tree that indicate whether they are expanded or collapsed.")]
		[TreeViewCtrlCategory("Appearance")]
		public bool ShowPluses
		{
			get
			{
				return m_showPluses;
			}
			set
			{
				m_showPluses = value;
			}
		}

		[Description("True if the control will fire server-side events or false if it will fire client-side events.")]
		[TreeViewCtrlCategory("Behavior")]
		public bool UseServerSideEvents
		{
			get
			{
				return m_useServerSideEvents;
			}
			set
			{
				m_useServerSideEvents = value;
			}
		}

		[TreeViewCtrlCategory("Behavior"), Description("The webservice the tree control will do a callback to on an item callback menu item.")]
		public string WebService
		{
			get
			{
				// An absolute address parses and is returned unchanged. A relative one makes the
				// Uri constructor throw UriFormatException.
				try{
					new Uri(m_webService);
					return m_webService;
				}catch(UriFormatException){
					return new Uri(new Uri(this.Page.Request.Url.GetLeftPart(UriPartial.Path)), m_webService).ToString();
				}
			}
			set
			{
				m_webService = value;
			}
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Gets a string resource from the resource manager.
		/// </summary>
		/// <param NAME="resourceName">The resource to retrieve</param>
		protected string GetStringResource(string resourceName)
		{
			string resource = ((ResourceManager)this.ResMgr).GetString(resourceName);

			// A missing resource throws instead of returning null, so a rendering step with a
			// missing template stops there. Placeholder 0 of the message is the resource name and
			// placeholder 1 is this control's full type name.
			if (resource == null)
			{
				string errorMessage = ((ResourceManager)this.ResMgr).GetString("MissingResourceErrorMessage");
				if (errorMessage == null)
				{
					errorMessage = "(Error message resource not found, using default) '{0}' resource for '{1}' not found";
				}
				throw new ArgumentException(String.Format(errorMessage, resourceName, this.GetType().FullName));
			}

			return resource;
		}

		/// <summary>
		/// Loads the details of the last postback from the stored ViewState data.
		/// </summary>
		/// <param NAME="savedState">The ViewState details from the last postback</param>
		protected override void LoadViewState(object savedState)
		{
			// Slot 0 holds the base state and slots 1 to 11 hold the fields, in the same order
			// SaveViewState stores them. m_webService has no slot.
			object[] myState = (object[]) savedState;

			// Load the base control's ViewState
			base.LoadViewState(myState[0]);

			// Load back the instance variables in the same order they were saved
			m_behaviorPath = (string) myState[1];
			m_defaultStyle = (string) myState[2];
			m_expandedImageUrl = (string) myState[3];
			m_hoverStyle = (string) myState[4];
			m_imagePath = (string) myState[5];
			m_imageUrl = (string) myState[6];
			m_selectedXPath = (string) myState[7];
			m_selectedStyle = (string) myState[8];
			m_showLines = (bool) myState[9];
			m_showPluses = (bool) myState[10];
			m_useServerSideEvents = (bool) myState[11];

			//Get back xml data from the client
			Xml = this.Page.Request.Form[this.XmlId];
			// The posted hidden field named by XmlId replaces Xml. When the field is absent, Xml
			// becomes empty, and RenderSmartClient then skips the load script and the hidden
			// fields.
			if(Xml == null)
				Xml = "";
			// The posted selection overrides the value just read from slot 7, so a node chosen in
			// the browser survives the postback.
			if(this.Page.Request.Form[SelectedItemKey] != null)
				m_selectedXPath = this.Page.Request.Form[this.SelectedItemKey];
		}

		/// <summary>
		/// Called when [init].
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
		}

		/// <summary>
		/// Called when [pre render].
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// The keys come from the type name, not the ID, so several trees on one page share a
			// single copy of each script block.
			string clientScriptName = this.GetType().FullName + "_Script";
			string clientScriptSupportName = this.GetType().FullName + "_ScriptSupport";

			base.OnPreRender(e);
			// The scripts are registered only for the same browsers that Render sends to
			// RenderSmartClient.
			if(IsSmartClient(this.Context.Request.Browser))
			{
				if(!Page.ClientScript.IsClientScriptBlockRegistered(typeof(TreeViewCtrl), clientScriptName))
				{
					Page.ClientScript.RegisterClientScriptBlock(typeof(TreeViewCtrl), clientScriptName, this.GetStringResource("SmartRenderingScript_nonlocalized"));
				}
				if(!Page.ClientScript.IsClientScriptBlockRegistered(typeof(TreeViewCtrl), clientScriptSupportName))
				{
					// Before registration, the behavior path is inserted into placeholder 0 of the
					// support script.
					Page.ClientScript.RegisterClientScriptBlock(typeof(TreeViewCtrl), clientScriptSupportName, this.SetScriptSettings(this.GetStringResource("SmartRenderingScriptSupport_nonlocalized")));
				}
			}
		}

		/// <summary>
		/// Draws the tree view on the client.
		/// </summary>
		/// <param NAME="writer">The HTML textwriter to use for rendering</param>
		protected override void Render(HtmlTextWriter writer)
		{
			// The browser test is repeated here rather than stored, so OnPreRender and Render use
			// the same rule on the same request.
			if(IsSmartClient(this.Context.Request.Browser))
				this.RenderSmartClient(writer);
			else
				this.RenderDumbClient(writer);

			// Child controls are written after the tree output, whichever branch ran.
			if(HasControls())
				RenderChildren(writer);
		}

		/// <summary>
		/// Creates HTML and scripting for tree views that are rendered by smart clients.
		/// </summary>
		/// <param NAME="writer">The HTML textwriter to use for rendering</param>
		protected void RenderSmartClient(HtmlTextWriter writer)
		{
			// The template gets the ID as placeholder 0, the attribute string as 1 and the
			// behavior path as 2.
			writer.Write(this.SetClientTreeAttributes(this.GetStringResource("SmartRendering_nonlocalized")));

			if(Xml.Length > 0)
			{
				string loadXmlScript;

				// With no selection the load script's third argument is the string 0. Otherwise
				// the path is prepared through the base helpers, and FindNode's result is passed
				// instead.
				if(this.SelectedXPath.Length == 0)
				{					
					loadXmlScript = string.Format(this.GetStringResource("LoadXmlScript_nonlocalized"), ID, this.XmlId, "0");
				}
				else
				{
					EnsureXPath();
					this.ExpandDescendants(this.SelectedXPath);

					loadXmlScript = string.Format(this.GetStringResource("LoadXmlScript_nonlocalized"), ID, this.XmlId, this.FindNode(this.SelectedXPath));
				}
				// These field names are the same ones LoadViewState reads on the next postback,
				// which closes the round trip for the XML and the selection.
				Page.ClientScript.RegisterHiddenField(this.XmlId, Xml);
				Page.ClientScript.RegisterHiddenField(this.SelectedItemKey, this.SelectedXPath);
				// The startup script key is tied to ID, so on a page with several trees each
				// tree's load script is emitted.
				Page.ClientScript.RegisterStartupScript(typeof(TreeViewCtrl), ID + "_loadXmlScript", loadXmlScript);
			}
		}

		/// <summary>
		/// Creates HTML and scripting for tree views that are rendered by dumb clients.
		/// </summary>
		/// <param NAME="writer">The HTML textwriter to use for rendering</param>
		protected void RenderDumbClient(HtmlTextWriter writer)
		{
		}

		/// <summary>
		/// Saves the details of the last postback from the live version.
		/// </summary>
		/// <returns>An object containing the current ViewState details</returns>
		protected override object SaveViewState()
		{
			// Create an object array big enough to hold all the instance variables
			object[] myState = new object[]
			 {
				 base.SaveViewState(),
				 m_behaviorPath,
				 m_defaultStyle,
				 m_expandedImageUrl,
				 m_hoverStyle,
				 m_imagePath,
				 m_imageUrl,
				 m_selectedXPath,
				 m_selectedStyle,
				 m_showLines,
				 m_showPluses,
				 m_useServerSideEvents,
			 };

			// LoadViewState reads these slots by fixed index. A new field must go at the same
			// position in both methods.
			return myState;
		}

		/// <summary>
		/// Gets the Key to store the selected item in.
		/// </summary>
		protected string SelectedItemKey
		{
			get
			{
				// For an ID of tree1 the key is tree1_selected. It names the hidden field and also
				// becomes the selectedInputField attribute.
				return ID + "_selected";
			}
		}

		/// <summary>
		/// Sets the client tree treatment attributes.
		/// </summary>
		/// <param NAME="clientTree">The client tree to use as a base</param>
		protected string SetClientTreeAttributes(string clientTree)
		{
			// vals and attributes are parallel arrays: entry i of one pairs with entry i of the
			// other. Any addition or reordering must change both.
			object[] vals = {
							DefaultPage,
							this.m_defaultStyle,
							this.m_expandedImageUrl,
							this.m_hoverStyle,
							this.m_imagePath,
							this.m_imageUrl,
							this.m_selectedStyle,
							this.SelectedItemKey,
							this.m_showPluses,
							this.m_showLines,
							Target,
							this.WebService,
						};
			string[] attributes = { 
									  "defaultPage",
									  "defaultStyle",
									  "expandedImageUrl",
									  "hoverStyle",
									  "systemImagesPath",
									  "imageUrl",
									  "selectedStyle",
									  "selectedInputField",
									  "showPlus",
									  "showLines",
									  "target",
									  "webService",
								  };

			string attributeString = "";
			for (int i=0;i<vals.Length;i++)
			{
				// A value whose string form is empty produces no attribute. For example,
				// defaultStyle node with an empty hoverStyle yields only defaultStyle="node".
				// Values are inserted as they are, with no encoding.
				if (vals[i].ToString() != "")
				{
					attributeString += " " + attributes[i] + "=\"" + vals[i].ToString() + "\"";
				}
			}
			// The template is a composite format string, so any literal braces in it must be
			// doubled.
			return(String.Format(clientTree, ID, attributeString, this.m_behaviorPath));
		}

		/// <summary>
		/// Sets the script settings.
		/// </summary>
		protected string SetScriptSettings(string clientScript)
		{
			// The getter returns m_behaviorPath as stored, which already went through the setter's
			// trimming.
			return(String.Format(clientScript, this.BehaviorPath));
		}

		/// <summary>
		/// Gets the hidden input id for the xml control.
		/// </summary>
		protected string XmlId
		{
			get
			{
				// For an ID of tree1 the hidden field is tree1_xml.
				return ID + "_xml";
			}
		}

		#endregion

		#region Private helper methods

		private bool IsSmartClient(HttpBrowserCapabilities browser)
		{
			// MinorVersion >= 0 holds for any reported minor version, so the test amounts to IE
			// with major version 5 or later. IE 6.0 passes, while any other browser name fails.
			// Upper-casing makes the name match regardless of case.
			return (browser.Browser.ToUpper() == "IE" && ((browser.MajorVersion == 5 && browser.MinorVersion >= 0) || (browser.MajorVersion > 5)));
		}

		private BrarezaResourceManager ResMgr
		{			
			get
			{
				// The lock keeps concurrent first calls on one instance from each creating a
				// manager.
				lock(this)
				{
					if(m_resMgr == null)
                        m_resMgr = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();
				}
				return m_resMgr;
			}
		}

		#endregion
	}

	/// <summary>
	/// Tracks whether the page has unsaved changes and prompts before navigating away.
	/// </summary>
	[Guid("C79A8988-3550-4d41-8E09-385B1262B802")]
	public class PageDirtyCtrl : System.Web.UI.WebControls.WebControl, System.Web.UI.INamingContainer
	{
		/// <summary>
		/// These names are fixed rather than built from the control ID. OnLoad reads and
		/// OnPreRender writes fields under exactly these names, each holding 0 or 1.
		/// </summary>
		private const string dirtyHiddenFieldName = "PageDirtyCtrl_Dirty";
		private const string oldDirtyHiddenFieldName = "PageDirtyCtrl_OldDirty";

		private bool m_dirty;
		private string m_message;
		private bool m_oldDirty;
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;

		public PageDirtyCtrl()
		{
			// The default prompt comes from the NavigationPrompt resource.
			// ResourceManager.GetString returns null when that resource is missing.
			m_message = ((System.Resources.ResourceManager)ResMgr).GetString("NavigationPrompt");
			m_dirty = false;
		}

		#region Data members

		public bool Dirty
		{
			get
			{
				return m_dirty;
			}
			set
			{
				m_dirty = value;
			}
		}

		public string Message
		{
			get
			{
				return m_message;
			}
			set
			{
				m_message = value;
			}
		}

		#endregion

		#region Event handlers

		protected override void OnLoad(EventArgs e)
		{
			// The child is created on every load and added before base.OnLoad, so RenderChildren
			// in Render draws it. The naming container prefixes its ID.
			MessagingCtrl messageCtrl = new MessagingCtrl();
			messageCtrl.ID = "MessageCtrl";
			messageCtrl.OnReceiveMessage = "PageDirtyCtrl_OnMessage(id, data)";

			this.Controls.Add(messageCtrl);

			base.OnLoad (e);

			// A posted 1 converts to Int32 1 and then to true, and 0 becomes false. Non-numeric
			// text makes ToInt32 throw FormatException. A posted value overwrites any Dirty set
			// before OnLoad.
			if(this.Page.Request.Form[PageDirtyCtrl.dirtyHiddenFieldName] != null)
				this.Dirty = Convert.ToBoolean(Convert.ToInt32(this.Page.Request.Form[PageDirtyCtrl.dirtyHiddenFieldName]));

			if(this.Page.Request.Form[PageDirtyCtrl.oldDirtyHiddenFieldName] != null)
				this.m_oldDirty = Convert.ToBoolean(Convert.ToInt32(this.Page.Request.Form[PageDirtyCtrl.oldDirtyHiddenFieldName]));
		}

		protected override void OnPreRender(EventArgs e)
		{			
			// ReflectedType here is the type declaring this method, PageDirtyCtrl, even on a
			// derived instance. The script keys therefore stay the same for subclasses.
			Type thisType = System.Reflection.MethodBase.GetCurrentMethod().ReflectedType;			

			RenderScriptBlock(this.ResMgr, thisType.FullName);
			RenderScriptVarsBlock(this.ResMgr, thisType.FullName);
			RenderStartupScriptBlock(this.ResMgr, thisType.FullName);

			// Convert.ToInt32 of a bool gives 1 or 0, the form OnLoad parses back.
			this.Page.ClientScript.RegisterHiddenField(PageDirtyCtrl.dirtyHiddenFieldName, Convert.ToInt32(this.Dirty).ToString());
			this.Page.ClientScript.RegisterHiddenField(PageDirtyCtrl.oldDirtyHiddenFieldName, Convert.ToInt32(this.m_oldDirty).ToString());
			this.Page.ClientScript.RegisterOnSubmitStatement(typeof(PageDirtyCtrl), thisType.FullName + "_Submit", "PageDirtyCtrl_OnSubmit();");

			// The refresh block is added only on a postback where the page is not dirty.
			if(this.Dirty == false && this.Page.IsPostBack)
				this.RenderRefreshNodeBlock(this.ResMgr, thisType.FullName);

			base.OnPreRender (e);
		}

		#endregion

		#region Rendering methods

		protected override void Render(HtmlTextWriter writer)
		{
			// This copy runs after OnPreRender has already registered both hidden fields with the
			// values held at that time.
			this.m_oldDirty = this.m_dirty;

			this.RenderChildren(writer);
		}

		#endregion

		#region Helper methods

		protected void RenderRefreshNodeBlock(System.Resources.ResourceManager rm, string typeName)
		{
			string refreshNodeBlockScriptKey = typeName + "_RefreshNode";
			string refreshNodeBlockScript = rm.GetString("RefreshNodeBlock_nonlocalized");
			// These helpers treat an empty resource the same as a missing one and throw.
			if(refreshNodeBlockScript == null || refreshNodeBlockScript.Length == 0)
			{
				throw new InvalidOperationException("RefreshNodeBlock resource not found");
			}
			
			this.Page.ClientScript.RegisterStartupScript(typeof(PageDirtyCtrl), refreshNodeBlockScriptKey, refreshNodeBlockScript);
		}

		protected void RenderScriptBlock(System.Resources.ResourceManager rm, string typeName)
		{
			string scriptBlockKey = typeName + "_Script";
			string scriptBlock = rm.GetString("ScriptBlock_nonlocalized");
			if(scriptBlock == null || scriptBlock.Length == 0)
			{
				throw new InvalidOperationException("Script resource not found");
			}

			if(this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(PageDirtyCtrl), scriptBlockKey) == false)
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(PageDirtyCtrl), scriptBlockKey, scriptBlock);
			}
		}

		protected void RenderScriptVarsBlock(System.Resources.ResourceManager rm, string typeName)
		{
			string scriptVarsBlockKey = typeName + "_ScriptVars";
			string scriptVarsBlock = rm.GetString("ScriptVarsBlock_nonlocalized");
			if(scriptVarsBlock == null || scriptVarsBlock.Length == 0)
			{
				throw new InvalidOperationException("ScriptVarsBlock resource not found");
			}
			// Placeholders 0 to 3 are the two error texts, Message, and the combined prompt. The
			// prompt always uses the NavigationPrompt resource, not Message. The escaped \n pairs
			// stay as backslash-n text, so with A, B and C the prompt is A\n\nB\n\nC.
			scriptVarsBlock = String.Format(scriptVarsBlock, rm.GetString("SetDirtyError"), rm.GetString("GetDirtyError"), this.Message, rm.GetString("PreMessage") + "\\n\\n" + rm.GetString("NavigationPrompt") + "\\n\\n" + rm.GetString("PostMessage"));

			// Registration happens once per page under a type-based key, so when several instances
			// are present, only the first one's Message reaches the script.
			if(this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(PageDirtyCtrl), scriptVarsBlockKey) == false)
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(PageDirtyCtrl), scriptVarsBlockKey, scriptVarsBlock);
			}
		}

		protected void RenderStartupScriptBlock(System.Resources.ResourceManager rm, string typeName)
		{
			string startupScriptBlockKey = typeName + "_StartupScriptBlock";
			string startupScriptBlock = rm.GetString("StartupScriptBlock_nonlocalized");
			if(startupScriptBlock == null || startupScriptBlock.Length == 0)
			{
				throw new InvalidOperationException("StartupScript resource not found");
			}

			if(this.Page.ClientScript.IsStartupScriptRegistered(typeof(PageDirtyCtrl), startupScriptBlockKey) == false)
			{
				this.Page.ClientScript.RegisterStartupScript(typeof(PageDirtyCtrl), startupScriptBlockKey, startupScriptBlock);
			}
		}

		private BrarezaResourceManager ResMgr
		{			
			get
			{
				// As in the tree control, the lock keeps the lazy creation to a single manager per
				// instance.
				lock(this)
				{
					if(m_resMgr == null)
                        m_resMgr = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();
				}
				return m_resMgr;
			}
		}

		#endregion
	}
}
