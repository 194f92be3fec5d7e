using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Presentation;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// A ToolBarButton Control.
    /// </summary>
    [DefaultProperty("ImageUrl"), ToolboxData("<{0}:ToolBarButton runat=server></{0}:ToolBarButton>"), Guid("75428ba7-715c-4153-8991-28fdc5acb6b5")]
    public class ToolBarButton : ImageButton, IToolBarButton
    {
        [
        Category("Data"),
        Bindable(true),
        Description("The URL of the image to display when the button is disabled."),
        DefaultValue("")
        ]
        public string DisabledImageUrl
        {
            get
            {
                return m_myDisabledImageUrl;
            }
            set
            {
                m_myDisabledImageUrl = value;
            }
        }

        [
        Category("Appearance"),
        Bindable(true),
        Description("Is the button enabled?"),
		DefaultValue("true")
        ]
        public override bool Enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
            }
        }

        /// <summary>
        /// Clientside JavaScript
        /// </summary>
		[
		Category("Data"),
		Bindable(true),
		DefaultValue("true")
		]
		public string ClientScript
		{
			get
			{
                return m_ClientScript;
			}
			set
			{
				m_ClientScript = value;
			}
    }

		#region Client Interaction
        protected void RegisterClientScript()
        {
            string sJavaScript =
            @"
				<script language='javascript' type='text/javascript'>
				<!-- //
					function TBButton_MouseOver(obj)
					{
            obj.style.backgroundColor = '#ffffff';
					}

					function TBButton_MouseOut(obj)
					{
            obj.style.backgroundColor = '';
					}
				// -->
				</script>";

            // The block is keyed by type and a fixed name, so a page with many buttons emits the
            // hover functions only once.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(ToolBarButton), "Brareza.NS.UI.Controls.ToolBarButton"))
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(ToolBarButton), "Brareza.NS.UI.Controls.ToolBarButton", sJavaScript);
            }
        }

        /// <summary>
        /// Registration must happen before rendering, because the onmouseover and onmouseout
        /// attributes added in Render call these functions by name.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            RegisterClientScript();
            base.OnLoad(e);
        }

		/// <summary>
		/// An enabled button renders as a normal image button with hover handlers. A disabled one
		/// writes a bare img tag with no click, hover or postback, so DisabledImageUrl must be set
		/// or the image has no source.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
            if (Enabled)
            {
                // The onclick attribute is added only for a non-empty script. A null ClientScript
                // differs from string.Empty, so it would still be added, with an empty value.
                if (m_ClientScript != string.Empty)
                {
                    Attributes.Add("onclick", m_ClientScript);
                }

                Attributes.Add("onmouseover", "TBButton_MouseOver(this)");
                Attributes.Add("onmouseout", "TBButton_MouseOut(this)");

                base.Render(output);
            }
            else
            {
				// build the disabled image.
				output.Write("<img src='{0}' align='middle' id='{1}' title='{2}'>", DisabledImageUrl, ClientID, ToolTip);
            }
		}
		#endregion

        #region View State persistence
        /// <summary>
        /// The array order is the contract with LoadViewState: base state first, then Enabled,
        /// DisabledImageUrl and ClientScript. Changing the order or count here without changing
        /// both methods breaks the casts on postback.
        /// </summary>
        protected override object SaveViewState()
        {
            object baseState = base.SaveViewState();
            return
                new object[]
                {
                    baseState,
                    m_Enabled,
                    m_myDisabledImageUrl,
                    m_ClientScript
                };
        }

        /// <summary>
        /// This expects exactly the four-element array built by SaveViewState and casts each slot
        /// directly, so state saved in any other shape throws.
        /// </summary>
        protected override void LoadViewState(object viewState)
        {
            object[] myState = (object[]) viewState;
            base.LoadViewState(myState[0]);
            m_Enabled = (bool) myState[1];
            m_myDisabledImageUrl = (string) myState[2];
            m_ClientScript = (string) myState[3];
        }
        #endregion // View State persistence

        #region Additional Properties
        private string m_myDisabledImageUrl = string.Empty;

        private bool m_Enabled = true;

        private string m_ClientScript = string.Empty;
        #endregion // Additional Properties

        #region Helper methods to allow creation of toolbar buttons in code
        public static ToolBarButton NewCopyButton(Page page)
        {
            return NewButton("copy", page);
        }

        public static ToolBarButton NewSearchButton(Page page)
        {
            return NewButton("search", page);
        }

        public static ToolBarButton NewSearchAgainButton(Page page)
        {
            return NewButton("searchAgain", page);
        }

        public static ToolBarButton NewSaveButton(Page page)
        {
            return NewButton("save", page);
        }

        public static ToolBarButton NewTableButton(Page page)
        {
            return NewButton("table", page);
        }

        public static ToolBarButton NewPivotButton(Page page)
        {
            return NewButton("pivot", page);
        }

        public static ToolBarButton NewHTMLViewButton(Page page)
        {
            return NewButton("htmlView", page);
        }

        public static ToolBarButton NewGraphButton(Page page)
        {
            return NewButton("graph", page);
        }

        public static ToolBarButton NewChartButton(Page page)
        {
            return NewButton("chart", page);
        }

        public static ToolBarButton NewPrintButton(Page page)
        {
            return NewButton("print", page);
        }

        public static ToolBarButton NewInfoButton(Page page)
        {
            return NewButton("info", page);
        }

		public static ToolBarButton NewEditButton(Page page)
		{
			return NewButton("edit", page);
		}

		public static ToolBarButton NewDeleteButton(Page page)
		{
			return NewButton("delete", page);
		}

		public static ToolBarButton NewRemoveButton(Page page)
		{
			return NewButton("remove", page);
		}

		public static ToolBarButton NewRunButton(Page page)
		{
			return NewButton("run", page);
		}

		public static ToolBarButton NewRefreshButton(Page page)
		{
			return NewButton("refresh", page);
		}

		public static ToolBarButton NewImportButton(Page page)
		{
			return NewButton("import", page);
		}

		public static ToolBarButton NewHomeButton(Page page)
		{
			return NewButton("home", page);
		}

		public static ToolBarButton NewAddButton(Page page)
		{
			return NewButton("add", page);
		}

		public static ToolBarButton NewScheduleButton(Page page)
		{
			return NewButton("schedule", page);
		}

		public static ToolBarButton NewTreeRightClickButton(Page page)
		{
			return NewButton("tree", page);
		}

		public static ToolBarButton NewGridRightClickButton(Page page)
		{
			return NewButton("grid", page);
		}

		public static ToolBarButton NewStopButton(Page page)
		{
			return NewButton("stop", page);
		}

		public static ToolBarButton NewResynchButton(Page page)
		{
			return NewButton("resynch", page);
		}

		public static ToolBarButton NewNewWindowButton(Page page)
		{
			return NewButton("NewWindow", page);
		}

		public static ToolBarButton NewViewSavedButton(Page page)
		{
			return NewButton("ViewSaved", page);
		}

		public static ToolBarButton NewRoleManagerButton(Page page)
		{
			return NewButton("securityRoleManager", page);
		}

		public static ToolBarButton NewBrowseButton(Page page)
		{
            return NewButton("Browse", page);
		}

		/// <summary>
		/// The separator is a disabled button, so it renders as a plain img with the separator
		/// image and never posts back.
		/// </summary>
		public static ToolBarButton NewSeperatorButton()
		{
			return (
				new ToolBarButton()
				{
                    ImageAlign = ImageAlign.Middle,
                    ImageUrl = "/Brareza/images/imgSeparator.gif",
                    DisabledImageUrl = "/Brareza/images/imgSeparator.gif",
					ToolTip = "",
					Enabled = false
				}
			);
		}

		/// <summary>
		/// A "tree" prefix yields a TreeToolBarButton and "grid" a GridToolBarButton; every other
		/// prefix yields a plain button. For a prefix such as "save", the lookup keys are
		/// "saveGif", "saveDisabledGif" and "saveToolTip".
		/// </summary>
		protected static ToolBarButton NewButton(string resourcePrefix, Page page)
		{
			BrarezaResourceManager resource = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();

            ToolBarButton button;

            if (resourcePrefix == "tree")
            {
                button = new TreeToolBarButton();
            }
            else if (resourcePrefix == "grid")
            {
                button = new GridToolBarButton();
            }
            else
            {
                button = new ToolBarButton();
            }

            // The image file names come from the resources bound to this class, while the tooltip
            // comes from the Brareza resource manager. A new prefix therefore needs entries in
            // both places.
            ResourceManager Resource = new Brareza.NS.Utilities.BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
            button.ImageAlign = ImageAlign.Middle;
            string baseUrl = "/Brareza/images/";
            // The URL is "/Brareza/images/" followed by the resource value, so the resource must
            // hold only a file name, with no leading slash.
            button.ImageUrl = baseUrl + Resource.GetString(resourcePrefix + "Gif");
			button.DisabledImageUrl = baseUrl + Resource.GetString(resourcePrefix + "DisabledGif");
            button.ToolTip = resource.GetString(resourcePrefix + "ToolTip");

			return button;
		}

   public static Image NewSeparatorImage(Page page)
   {
     BrarezaResourceManager resource = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();
     return new Image() 
     {
        ImageUrl = "/Brareza/images/imgSeparator.gif",
        AlternateText = resource.GetString("separator")
     };
   }
		#endregion
	}

    /// <summary>
    /// This is the ToolBarButton that is used in the tree.
    /// </summary>
    [DefaultProperty("ImageUrl"), ToolboxData("<{0}:TreeToolBarButton runat=server></{0}:TreeToolBarButton>")]
    public class TreeToolBarButton : ToolBarButton
    {
        private ContextMenuCtrl m_contextMenuCtrl;
        private PageGuidCtrl m_pageGuidCtrl;
       
        public string Data
        {
            get
            {
                // An empty string is stored on first read, so Data never returns null and the
                // client script receives '' instead of the text "null".
                if (ViewState["TreeToolBarButton_Data"] == null)
                    ViewState["TreeToolBarButton_Data"] = "";
                return ViewState["TreeToolBarButton_Data"].ToString();

            }
            set
            {
                ViewState["TreeToolBarButton_Data"] = value;
            }
        }

		/// <summary>
		/// The guid is taken from the query or form in this order: ItemGuid, then ResourceGuid,
		/// then Guid. The first one present is cached in view state.
		/// </summary>
		public Guid ItemGuid
		{
            get
            {
                // A malformed guid, or no request value at all (which makes the unboxing of null
                // fail), makes the catch return Guid.Empty instead of throwing.
                try
                {
                    if (ViewState["TreeToolBarButton_ItemGuid"] == null)
                    {
                        if (Page.Request["ItemGuid"] != null)
                            ViewState["TreeToolBarButton_ItemGuid"] = new Guid(this.Page.Request["ItemGuid"]);
						else if (Page.Request["ResourceGuid"] != null)
							ViewState["TreeToolBarButton_ItemGuid"] = new Guid(this.Page.Request["ResourceGuid"]);
                        else if (Page.Request["Guid"] != null)
							ViewState["TreeToolBarButton_ItemGuid"] = new Guid(this.Page.Request["Guid"]);
                    }

                    return (Guid)ViewState["TreeToolBarButton_ItemGuid"];
                }
                catch
                {
                    return new Guid();
                }
            }
            set
            {
                ViewState["TreeToolBarButton_ItemGuid"] = value;
            }
		}

        public virtual Guid ContextMenuFactoryGuid
        { 
            get
            { 
                // When no factory is set, it defaults to the COM GUID of ItemContextMenuFactory,
                // and that value is stored in view state on first read.
                if (ViewState["TreeToolBarButton_FactoryGuid"] == null)
                    ViewState["TreeToolBarButton_FactoryGuid"] = typeof(ItemContextMenuFactory).GUID;

                return (Guid)ViewState["TreeToolBarButton_FactoryGuid"];
            }
            set
            { 
                ViewState["TreeToolBarButton_FactoryGuid"] = value;
            }
        }

        protected override void CreateChildControls()
        {
            m_contextMenuCtrl = new ContextMenuCtrl();
            Controls.Add(m_contextMenuCtrl);

            m_pageGuidCtrl = new PageGuidCtrl();
            Controls.Add(m_pageGuidCtrl);
            base.CreateChildControls();
        }
        
        /// <summary>
        /// base.OnLoad runs first so that the hover script is registered before the tree script.
        /// The tree script sets onclick directly, which replaces any ClientScript value.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RegisterTreeToolBarButtonClientScript();
        }

        protected void RegisterTreeToolBarButtonClientScript()
        {
            // The child controls must exist before m_pageGuidCtrl.PageGuid is read below.
            EnsureChildControls();

            // The factory is put in the page-scoped cache only on the first request. Its lowercase
            // guid string is the key that the client call passes back, so the key casing here must
            // match the format argument below.
            if (!Page.IsPostBack)
            {
                GlobalCacheImp gc = new GlobalCacheImp(m_pageGuidCtrl.PageGuid, Page.Session.SessionID);
                gc[ContextMenuFactoryGuid.ToString().ToLower()] = new ItemContextMenuFactory();
            }

            string sJavaScript =
            string.Format(
            @"<script language='javascript'>
				<!-- 
					function TreeToolBarButton_OnClick()
					{{
						ContextMenuCtrl_CallGetItemContextMenu( -1, -1, '{0}', '{1}', '{2}', '{3}' );

						// check if we have a tree. If we do, the navigate will have handled the refresh otherwise we force one

						var treeObject = null;						
						try {{ treeObject = window.parent.frames( 'left' ); }} catch(e) {{}}

						if (treeObject == null)
							return top.window.location.href = top.document.URL;

						return false;
					}}
				-->
				</script>",
				ContextMenuFactoryGuid.ToString().ToLower(),
				m_pageGuidCtrl.PageGuid.ToString(), 
				ItemGuid.ToString(),
				Data);

            // Only the first tree button's guids are written into the shared OnClick function.
            // Later tree buttons on the same page call that same function with the first button's
            // values.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(TreeToolBarButton), "Brareza.NS.UI.Controls.TreeToolBarButton"))
            {
                Page.ClientScript.RegisterClientScriptBlock(typeof(TreeToolBarButton), "Brareza.NS.UI.Controls.TreeToolBarButton", sJavaScript);
            }
    
            Attributes["onclick"] = "javascript:return TreeToolBarButton_OnClick();";
        }
    }
    
    /// <summary>
	/// 	Represents the entire navigation history of the currently logged in user.
	/// </summary>
    [
		Obsolete( "This class will be removed or made internal to the platform."),
	]
    public class NavigationHistory
    {
        #region Logic
        /// <summary>
		/// 	Includes entry in history.
		/// </summary>
		public static void AddEntry( Guid consoleGuid, Guid tabGuid, Guid treeGuid, string itemGuid, string sessionId )
		{
			// remove the specified entry from the history if it's already present
			ArrayList list = Load();
			{
				for ( int i = 0 ; i < list.Count ; i++ )
				{
					Entry existingEntry = (Entry) list[i];
					if ( existingEntry.ConsoleGuid == consoleGuid &&
						 existingEntry.TabGuid == tabGuid &&
						 existingEntry.TreeGuid == treeGuid )
					{
						list.RemoveAt(i);
						break;
					}
				}
			}

			// add the new entry to the front of the list
			Entry newEntry = new Entry( consoleGuid, tabGuid, treeGuid, itemGuid, sessionId );
			list.Insert( 0, newEntry );

			Save( list );
		}

		/// <summary>
		/// 	Gets the last-seen console.
		/// </summary>
		public static Guid GetLastConsole( string sessionId )
		{
			ArrayList list = Load();
			if ( list.Count > 0 )
			{
				if ( sessionId == null )
				{
					return ( (Entry) list[ 0 ] ).ConsoleGuid;
				}
				else
				{
					for ( int i = 0 ; i < list.Count ; i++ )
					{
						if ( String.Compare( ( (Entry) list[ i ] ).SessionId, sessionId ) == 0 )
						{
							return ( (Entry) list[ i ] ).ConsoleGuid;
						}
					}

					// if we have no match based on the current session, we fall
					// back and use the top entry we got anyway
					return ( (Entry) list[ 0 ] ).ConsoleGuid;
				}
			}
			else
			{
				return Guid.Empty;
			}
		}

		/// <summary>
		/// 	Gets the last-viewed item for the given console, tab and tree.
		/// </summary>
		public static string GetLastItem( Guid consoleGuid, Guid tabGuid, Guid treeGuid, string sessionId )
		{
			ArrayList list = Load();
			string item = null;

			// first, try to find an entry that matches the session as well as the console, tab, and tree
			if ( sessionId != null )
			{
				for ( int i = 0 ; i < list.Count ; i++ )
				{
					Entry entry = (Entry) list[ i ];
					if ( entry.ConsoleGuid == consoleGuid && entry.TabGuid == tabGuid )
					{
						if ( ( treeGuid.Equals( Guid.Empty ) || entry.TreeGuid == treeGuid )
							&& String.Compare( entry.SessionId, sessionId ) == 0 )
						{
							item = entry.Item;
							break;
						}
					}
				}
			}

			// if no item was found (usually because there is no matching entry in the history
			// for the requested session ID), try to find an item that matches just the console,
			// tab, and tree. This can either be a user with multiple open windows actively browsing
			// multiple objects at the same time, or it can be a returning user who has logged in
			// to a new session
			if ( item == null )
			{
				for ( int i = 0 ; i < list.Count ; i++ )
				{
					Entry entry = (Entry) list[ i ];
					// if the console and tab match...
					if ( entry.ConsoleGuid == consoleGuid && entry.TabGuid == tabGuid )
					{
						// ...and we're looking for the tree-agnostic last item, or the tree already matches...
						if ( treeGuid.Equals( Guid.Empty ) || entry.TreeGuid == treeGuid )
						{
							item = entry.Item;
							break;
						}
					}
				}
			}

			return item;
		}

		/// <summary>
		/// Only entries with a non-null Item are considered. When none exist, all four outputs stay
		/// empty or null.
		/// </summary>
		public static void GetLastItem( ref Guid consoleGuid,
										ref Guid tabGuid,
										ref Guid treeGuid,
										ref string item,
										string sessionId )
		{
			ArrayList list = Load();

			// we don't know what we're looking for, so we initialize everything to empty
			consoleGuid = Guid.Empty;
			tabGuid = Guid.Empty;
			treeGuid = Guid.Empty;
			item = null;

			// first, try to find an entry that matches the session
			if ( sessionId != null )
			{
				for ( int i = 0 ; i < list.Count ; i++ )
				{
					Entry entry = (Entry) list[ i ];
					if ( entry.Item != null && String.Compare( entry.SessionId, sessionId ) == 0 )
					{
						consoleGuid = entry.ConsoleGuid;
						tabGuid = entry.TabGuid;
						treeGuid = entry.TreeGuid;
						item = entry.Item;
						break;
					}
				}
			}

			// if no item was found (usually because there is no matching entry in the history
			// for the requested session ID), pick the top entry. This can either be a user with
			// multiple open windows actively browsing multiple objects at the same time, or
			// it can be a returning user who has logged in to a new session
			if ( item == null )
			{
				for ( int i = 0 ; i < list.Count ; i++ )
				{
					Entry entry = (Entry) list[ i ];
					if ( entry.Item != null )
					{
						consoleGuid = entry.ConsoleGuid;
						tabGuid = entry.TabGuid;
						treeGuid = entry.TreeGuid;
						item = entry.Item;
						return;
					}
				}
			}
		}

		/// <summary>
		/// 	Gets the last tab for a given console.
		/// </summary>
		public static Guid GetLastTab( Guid consoleGuid, string sessionId )
		{
			ArrayList list = Load();
			Guid tabGuid = Guid.Empty;

			// first, try to find an entry that matches the session as well as the console
			if ( sessionId != null )
			{
				for ( int i = 0 ; i < list.Count ; i++ )
				{
					Entry entry = (Entry) list[ i ];
					if ( entry.ConsoleGuid == consoleGuid && String.Compare( entry.SessionId, sessionId ) == 0 )
					{
						tabGuid = entry.TabGuid;
						break;
					}
				}
			}

			// if no match was found (usually because there is no matching entry in the history
			// for the requested session ID) try to find an entry that matches just the console.
			// This can either be a user with multiple open windows actively browsing multiple
			// objects at the same time, or it can be a returning user who has logged in to a
			// new session
			if ( tabGuid.Equals( Guid.Empty ) )
			{
				for ( int i = 0 ; i < list.Count ; i++ )
				{
					Entry entry = (Entry) list[ i ];
					if ( entry.ConsoleGuid == consoleGuid )
					{
						tabGuid = entry.TabGuid;
						break;
					}
				}
			}
			return tabGuid;
		}

		/// <summary>
		/// 	Gets the last tree for a given console and tab.
		/// </summary>
		public static Guid GetLastTree( Guid consoleGuid, Guid tabGuid, string sessionId )
		{
			ArrayList list = Load();
			Guid treeGuid = Guid.Empty;

			// first, try to find an entry that matches the session as well as the console and tab
			if ( sessionId != null )
			{
				for ( int i = 0 ; i < list.Count ; i++ )
				{
					Entry entry = (Entry) list[ i ];
					if ( entry.ConsoleGuid == consoleGuid && entry.TabGuid == tabGuid
						&& String.Compare( entry.SessionId, sessionId ) == 0 )
					{
						treeGuid = entry.TreeGuid;
						break;
					}
				}
			}

			// if no tree was found (usually because there is no matching entry in the history
			// for the requested session ID) try to find an entry that matches just the console
			// and the tab. This can either be a user with multiple open windows actively browsing
			// multiple objects at the same time, or it can be a returning user who has logged in
			// to a new session
			if ( treeGuid.Equals( Guid.Empty ) )
			{
				for ( int i = 0 ; i < list.Count ; i++ )
				{
					Entry entry = (Entry) list[ i ];
					if ( entry.ConsoleGuid == consoleGuid && entry.TabGuid == tabGuid )
					{
						treeGuid = entry.TreeGuid;
						break;
					}
				}
			}
			return treeGuid;
		}
		#endregion

        #region Private methods
        /// <summary>
        /// Load rejects any stored history whose root version differs from this value, and wraps
        /// that rejection in an BrireRenException. Changing this value makes existing saved histories
        /// unreadable instead of resetting them.
        /// </summary>
        private static readonly int xmlSchemaVersion = 1;

		/// <summary>
		/// 	Represents each item of history in the navigation history.
		/// </summary>
		protected class Entry
		{
			private Guid consoleGuid;
			private string item;	// must be string as can be ItemGuid or resourceGuid
			private Guid tabGuid;
			private Guid treeGuid;
			private string sessionId;

			public Entry( Guid consoleGuid, Guid tabGuid, Guid treeGuid, string item, string sessionId )
			{
				this.consoleGuid = consoleGuid;
				this.tabGuid = tabGuid;
				this.treeGuid = treeGuid;
				this.item = item;
				this.sessionId = sessionId;
			}

			/// <summary>
			/// 	Reconstructs a Entry object from an XmlNode
			/// </summary>
			public static Entry FromXml( XmlNode node )
			{
				XmlAttribute attribute;

				// get the console guid
				attribute = node.Attributes[ "consoleGuid" ];
				Guid consoleGuid;
				if ( attribute != null )
				{
					consoleGuid = new Guid( attribute.Value );
				}
				else
				{
					throw new BrireRenXmlSchemaException( "'consoleGuid' attribute missing from entry XML" );
				}

				// get the tab guid
				attribute = node.Attributes[ "tabGuid" ];
				Guid tabGuid;
				if ( attribute != null )
				{
					tabGuid = new Guid( attribute.Value );
				}
				else
				{
					throw new BrireRenXmlSchemaException( "'tabGuid' attribute missing from entry XML" );
				}

				// get the tree guid
				attribute = node.Attributes[ "treeGuid" ];
				Guid treeGuid;
				if ( attribute != null )
				{
					treeGuid = new Guid( attribute.Value );
				}
				else
				{
					throw new BrireRenXmlSchemaException( "'treeGuid' attribute missing from entry XML" );
				}

				// get the item
				String item;
				if ( node.Attributes[ "item" ] != null )
				{
					item = node.Attributes[ "item" ].Value;
				}
				else
				{
					item = null;
				}

				// get the session guid
				String sessionId;
				if ( node.Attributes[ "sessionId" ] != null )
				{
					sessionId = node.Attributes[ "sessionId" ].Value;
				}
				else
				{
					sessionId = null;
				}

				return new Entry( consoleGuid, tabGuid, treeGuid, item, sessionId );
			}

			/// <summary>
			/// 	ConsoleGuid
			/// </summary>
			public Guid ConsoleGuid
			{
				get
				{
					return consoleGuid;
				}
			}

			/// <summary>
			/// 	Item
			/// </summary>
			public string Item
			{
				get
				{
					return item;
				}
			}

			/// <summary>
			/// 	SessionId
			/// </summary>
			public string SessionId
			{
				get
				{
					return sessionId;
				}
			}

			/// <summary>
			/// 	TabGuid
			/// </summary>
			public Guid TabGuid
			{
				get
				{
					return tabGuid;
				}
			}

			/// <summary>
			/// 	Converts this item to an XML representation and writes it to the provided writer.
			/// </summary>
			/// <param name="writer">The XmlWriter receiving the XML representation of this navigation item</param>
			public void ToXml( XmlWriter writer )
			{
				writer.WriteStartElement( "entry" );
					writer.WriteAttributeString( "consoleGuid", consoleGuid.ToString() );
					writer.WriteAttributeString( "tabGuid", tabGuid.ToString() );
					writer.WriteAttributeString( "treeGuid", treeGuid.ToString() );
					if ( item != null )
					{
						writer.WriteAttributeString( "item", item );
					}
					if ( sessionId != null )
					{
						writer.WriteAttributeString( "sessionId", sessionId );
					}
				writer.WriteEndElement();
			}

			/// <summary>
			/// 	TreeGuid
			/// </summary>
			public Guid TreeGuid
			{
				get
				{
					return treeGuid;
				}
			}
		}
        #endregion

		#region Persistence
		/// <summary>
		/// 	Loads the history from user settings.
		/// </summary>
		protected static ArrayList Load()
		{
			try
			{
				// get the navigation history items XML from settings
				string historyXmlString = (string) UserSettings.LoadSettings( typeof( NavigationHistory ).FullName );
				if ( historyXmlString == null )
				{
					return new ArrayList();
				}

				// parse the XML string into an XML document
				XmlDocument document = new XmlDocument();
					// With no resolver, external DTDs and entities in the stored settings are not
					// fetched.
					document.XmlResolver = null;
					document.LoadXml( historyXmlString );

				// validate the XML
				XmlNode root = document.DocumentElement;
				if ( root == null )
				{
					throw new BrireRenXmlSchemaException( "Loaded history XML is empty" );
				}
				XmlAttribute version = root.Attributes[ "version" ];
				if ( version == null || Convert.ToInt32( version.Value ) != xmlSchemaVersion )
				{
					throw new BrireRenXmlSchemaException( "Version attribute is missing or incorrect" );
				}

				// construct an array of items based on the XML
				ArrayList entries = new ArrayList();
				foreach ( XmlNode entryNode in document.DocumentElement.SelectNodes( "entry" ) )
				{
					entries.Add( Entry.FromXml( entryNode ) );
				}
				return entries;
			}
			catch ( Exception e )
			{
				throw new BrireRenException( "An error occurred loading the navigation history", e );
			}
		}

		/// <summary>
		/// 	Saves the current history settings.
		/// </summary>
		protected static void Save( ArrayList entries )
		{
			try
			{
				// write the navigation history as XML
				StringWriter xmlBuilder = new StringWriter();
				XmlTextWriter writer = new XmlTextWriter( xmlBuilder );
				{
					writer.WriteStartElement( "NavigationHistory" );
						writer.WriteAttributeString( "version", Convert.ToString( xmlSchemaVersion ) );
						for ( int index = 0 ; index < entries.Count ; index++ )
						{
							( (Entry) entries[ index ] ).ToXml( writer );
						}
					writer.WriteEndElement();
				}
				UserSettings.SaveSettings( typeof( NavigationHistory ).FullName, xmlBuilder.GetStringBuilder().ToString() );
			}
			catch ( Exception e )
			{
				throw new BrireRenException( "An error occurred saving the navigation history", e );
			}
		}
		#endregion
	}
}
