/*
 * Renders an item's context menu as one row of links separated by " | ", with nested menus
 * flattened into that row and separators dropped. DataBind fetches the menu from
 * ItemContextMenuFactory when SourceContextMenu was not assigned, taking the item from nodeGuid or
 * the ItemGuid query-string value and passing the current session, URL and browser level.
 * OnPreRender can hide the control for browsers below the Full level, and it registers four script
 * blocks read from the resource manager. Render then builds the links inside a div, so DataBind,
 * or a direct assignment of SourceContextMenu, must happen before rendering or nothing is drawn.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ItemManagement;
using Brareza.NS.Presentation;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using ComponentArt.Web.UI;
using ComponentArt.Web.UI.Extensions;
using System.Collections;
using Brareza.NS.Targeting;
using ResourceManager = System.Resources.ResourceManager;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Each link calls the client function CategoryMenuOnClick, so that function must come from one
	/// of the script resources registered in OnPreRender.
	/// </summary>
	[ToolboxData("<{0}:CategoryMenuCtrl runat=server></{0}:CategoryMenuCtrl>")]
	[Guid("b4e69041-0c62-48c8-965a-61e8d63b0c4a")]
    [Obsolete("This class will be made internal to the platform.")]
	public class CategoryMenuCtrl : System.Web.UI.WebControls.WebControl
	{
        /// <summary>
        /// Item whose menu DataBind fetches; while it is Guid.Empty, DataBind tries the ItemGuid
        /// query-string value instead.
        /// </summary>
        public virtual System.Guid nodeGuid
        {
            get { return this.m_itemGuid; }
            set { this.m_itemGuid = value; }
        }

        /// <summary>
        /// Write-only switch, true by default; setting it to false keeps the control visible for
        /// every browser level.
        /// </summary>
        public bool PerformBrowserTest
        {
            set { m_bPerformBrowserTest = value; }
        }

		/// <summary>
		/// Assigning a menu before DataBind skips the factory lookup entirely; Render draws
		/// whatever menu this holds.
		/// </summary>
		public virtual Brareza.NS.ItemManagement.ContextMenu SourceContextMenu
		{
			get
			{
				return m_contextMenu;
			}
			set
			{
				m_contextMenu = value;
			}
		}

        public string BasePath
        {
            get
            {
                // GetLeftPart(UriPartial.Path) drops the query string and fragment before the base
                // path is worked out.
                return UIUtilities.BasePath(this.Page.Request.Url.GetLeftPart(UriPartial.Path));
            }
        }

        protected override void CreateChildControls()
		{
            // The ContextMenuCtrl becomes the first child, before any links that Render adds
            // later.
            m_contextMenuCtrl = new ContextMenuCtrl();
            Controls.Add(m_contextMenuCtrl);
			base.CreateChildControls();
		}

		/// <summary>
		/// Appends, for each item, a HyperLink followed by a " | " literal to this control's
		/// children; submenus are walked recursively into the same flat list, and separator items
		/// are skipped.
		/// </summary>
		protected void RecursivelyRenderMenu(Brareza.NS.ItemManagement.ContextMenu cm)
		{
			if( cm.Items.Count > 0)
			{
				IEnumerator en = cm.Items.GetEnumerator();

				// The loop ends at the first null item, so items after a null entry are not
				// rendered.
				while(en.MoveNext() && en.Current != null)
				{
					Brareza.NS.ItemManagement.IContextMenuBase cmb = (Brareza.NS.ItemManagement.IContextMenuBase)en.Current;

					if(cmb.Target == Brareza.NS.ItemManagement.ContextMenuItemTarget.ContextMenu)
					{
						this.RecursivelyRenderMenu((Brareza.NS.ItemManagement.ContextMenu)cmb);
					}
					else if(cmb.Target != Brareza.NS.ItemManagement.ContextMenuItemTarget.Separator)
					{	
						// Create the menu
						HyperLink t = new HyperLink();
                        // Values are concatenated into a javascript: URL; text values are
                        // written as script escape sequences so they stay inside the string literal.
                        t.NavigateUrl = "javascript:CategoryMenuOnClick( '" + cmb.Guid.ToString("B") + "', '" + Escaping.Escape(cmb.Data, EscapeFor.JavaScriptStringWithIndividualCharacters) + "', '" + ((int)cmb.Target).ToString() + "', '" + Escaping.Escape(cmb.LocalisedName, EscapeFor.JavaScriptStringWithIndividualCharacters) + "', '" + Escaping.Escape(cmb.TargetName, EscapeFor.JavaScriptStringWithIndividualCharacters) + "' )";
						// HTML-encoding makes the name display as literal text even when it
						// contains markup characters.
						t.Text = System.Web.HttpUtility.HtmlEncode(cmb.LocalisedName);
                        t.CssClass = "bc";
                        Controls.Add(t);

                        Controls.Add(new LiteralControl(" | "));
					}
                }
                // Removes the " | " that follows the last link so the row does not end with a
                // separator.
                if (this.Controls[this.Controls.Count - 1] is LiteralControl)
                {
                    this.Controls.RemoveAt(this.Controls.Count - 1);
                }
			}
		}
		
		public override void DataBind ()
		{
            // The lookup runs only when no menu was assigned, so a menu set by the page is never
            // replaced.
            if (SourceContextMenu == null)
            {
                if (Guid.Empty == nodeGuid)
                {
                    if (Page.Request.QueryString.Get("ItemGuid") != null)
                    {
                        // The Guid constructor throws a FormatException when the query-string
                        // value is not a valid Guid.
                        nodeGuid = new Guid(Page.Request.QueryString["ItemGuid"]);
                    }
                }

				HttpStateArgs args = new HttpStateArgs();
                // Reads Context.Session, so session state must be enabled for the page.
                args.strSessionID = Context.Session.SessionID;
                args.nSessionTimeout = Context.Session.Timeout;
                args.bIsNewSession = Context.Session.IsNewSession;
                args.RequestUrl = Context.Request.Url;
                args.BrowserLevel = Brareza.NS.Presentation.BrowserSupport.GetLevel(Context.Request.Browser);

				ItemContextMenuFactory icmf = new ItemContextMenuFactory();
                // The node Guid is passed as a string in the default hyphenated form, and the
                // other two arguments are empty.
                this.SourceContextMenu = icmf.GetContextMenu(Page.Request.Url.ToString(), nodeGuid.ToString(), String.Empty, Guid.Empty, args);
			}

			base.DataBind();
		}

		protected override void OnPreRender(EventArgs e)
		{
            // When the test is on (the default), the control is hidden unless the browser level is
            // Full.
            if (m_bPerformBrowserTest)
            {
                // Visibility is worked out anew on each request, so a value set earlier in the
                // page cycle is overwritten while the test is on.
                this.Visible = (Brareza.NS.Presentation.BrowserSupport.GetLevel(Page.Request.Browser) == Brareza.NS.Presentation.BrowserSupportLevel.Full);
            }

            // Both client script blocks are registered in this order, so the variables block is
            // written before the script that uses it; the startup and web-service blocks are
            // written later as startup scripts.
            this.RenderScriptVarsBlock(this.ResMgr);
            this.RenderScriptBlock(this.ResMgr);
            this.RenderStartupScriptBlock(this.ResMgr);
            this.RenderWebServiceBlock(this.ResMgr);

		    base.OnPreRender (e);
		}

        protected override void Render(HtmlTextWriter writer)
        {
            if (SourceContextMenu != null)
            {
                Controls.Add(new LiteralControl("<div>"));

                // Unwanted items are purged from the menu before the links are built from it.
                SourceContextMenu.PurgeUnwantedMenuItems();
                RecursivelyRenderMenu(SourceContextMenu);

                this.Controls.Add(new LiteralControl("</div>"));
            }

            base.Render(writer);
        }

        /// <summary>
        /// Throws InvalidOperationException when the resource is missing or empty; the key includes
        /// ClientID, so each instance on a page registers its own copy.
        /// </summary>
        protected void RenderScriptVarsBlock(ResourceManager rm)
        {
            string script = rm.GetString("ScriptVarsBlock_nonlocalized");

            if (script == null || script.Length == 0)
            {
                throw new InvalidOperationException("ScriptVarsBlock resource not found");
            }

            string key = this.ClientID + "_ScriptVarsBlock";
            if(!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(CategoryMenuCtrl), key))
            {
                this.Page.ClientScript.RegisterClientScriptBlock(typeof(CategoryMenuCtrl), key, script);
            }
        }

        protected void RenderScriptBlock(ResourceManager rm)
        {
            string script = rm.GetString("ScriptBlock_nonlocalized");

            if (script == null || script.Length == 0)
            {
                throw new InvalidOperationException("Script resource not found");
            }

            string key = ClientID + "_ScriptBlockt";
            if(!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(CategoryMenuCtrl), key))
            {
                this.Page.ClientScript.RegisterClientScriptBlock(
                    typeof(CategoryMenuCtrl),
                    key,
                    script);
            }
        }

        protected void RenderWebServiceBlock(ResourceManager rm)
        {
            string script = rm.GetString("WebServiceBlock_nonlocalized");

            if (script == null || script.Length == 0)
            {
                throw new InvalidOperationException("WebServiceBlock resource not found");
            }

            // String.Format fills {0} with the includes path, so any literal braces in the
            // resource text must be written doubled or formatting throws.
            script = String.Format(script, "/Brareza/NS/Includes/");

            string key = this.ClientID + "_WebServiceBlock";
            if(!this.Page.ClientScript.IsStartupScriptRegistered(typeof(CategoryMenuCtrl), key))
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(CategoryMenuCtrl), key, script);
            }
        }

        protected void RenderStartupScriptBlock(ResourceManager rm)
        {
            string script = rm.GetString("StartupScriptBlock_nonlocalized");

            if (script == null || script.Length == 0)
            {
                throw new InvalidOperationException("StartupScript resource not found");
            }

            string key = this.ClientID + "_StartupScriptBlock";
            if(!Page.ClientScript.IsStartupScriptRegistered(typeof(CategoryMenuCtrl), key))
            {
                this.Page.ClientScript.RegisterStartupScript(typeof(CategoryMenuCtrl), key, script);
            }
        }


        #region Service provider stuff and theming
        /// <summary>
        /// Created on first use and then kept, so every later script block comes from the same
        /// manager instance.
        /// </summary>
        private BrarezaResourceManager ResMgr
        {
            get
            {
		        lock (this)
                {
                    if (m_resMgr == null) m_resMgr = BrarezaResourceManager.GetResourceManager();
                }
                return m_resMgr;
            }
        }
		#endregion

        #region Member Vars
        [NonSerialized]private Brareza.NS.Utilities.BrarezaResourceManager m_resMgr = null;
        protected ContextMenuCtrl m_contextMenuCtrl;
        /// <summary>
        /// Guid.Empty means no item was set; DataBind then falls back to the query string.
        /// </summary>
        private Guid m_itemGuid = Guid.Empty;
		private Brareza.NS.ItemManagement.ContextMenu m_contextMenu = null;
        private bool m_bPerformBrowserTest = true;
		#endregion
	}
}
