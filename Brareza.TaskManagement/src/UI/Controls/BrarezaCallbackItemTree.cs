/*
 * An item tree that hands its configuration to client script instead of filling nodes on the
 * server. The tree is rendered inside one panel, next to a loading panel. The script is then
 * written from the "pagescript_nonlocalized" resource with the control IDs, root folder and tree
 * guids, class and interface filters, required permissions, client handler names, loading text and
 * a CSRF token. The root folders default to GenericItemTreeCallback.AllRootFolders. PreRender
 * registers a loading-text variable and the shared script includes, and Load sizes both panels.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI.XmlCallback;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS.Utilities;
using Brareza.NS.Security;

namespace Brareza.TaskManagement.UI.Controls
{
	[Guid("5c6b8bbe-1f08-4b30-ae2e-8e19777cbe1d")]
	public class BrarezaCallbackItemTree : BrarezaBaseTreeView, INamingContainer
	{
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(BrarezaCallbackItemTree));

		/// <summary>
		/// The literal text "null" is the default for each client handler name, and it is
		/// substituted as-is into the page script.
		/// </summary>
		protected string m_clientSideOnNodeMouseDoubleClick = "null";
		protected string m_clientSideOnTreeLoaded = "null";
		protected string m_clientSideOnNodeSelect = "null";

        protected bool m_showRootItem = true;
 		/// <summary>
 		/// This initial list is replaced in the constructor by
 		/// GenericItemTreeCallback.AllRootFolders.
 		/// </summary>
 		protected List<TreeAndItemPair> m_rootFolders = new List<TreeAndItemPair>();
		protected NSClassGuid m_baseClassGuid = NSClassGuid.EmptyClass;
 		/// <summary>
 		/// By default only Read permission is required.
 		/// </summary>
 		protected Guid[] m_requiredPermissions = new Guid[] { SecurityPermissionConstant.Read };
 		
		protected Panel m_panelTree = new Panel();
		protected Panel m_panelLoading = new Panel();

 		protected NSInterfaceGuid m_includeInterface = NSInterfaceGuid.EmptyInterface;
 		protected NSInterfaceGuid m_excludeInterface = NSInterfaceGuid.EmptyInterface;

		public NSInterfaceGuid ExcludeInterface
		{
			get
			{
				return m_excludeInterface;
			}
			set
			{
				m_excludeInterface = value;
			}
		}

		public NSInterfaceGuid IncludeInterface
		{
			get
			{
				return m_includeInterface;
			}
			set
			{
				m_includeInterface = value;
			}
		}

		public List<TreeAndItemPair> RootFolders
		{
			get
			{
				return m_rootFolders;
			}
			set
			{
				m_rootFolders = value;
			}
		}

		public NSClassGuid BaseClassGuid
		{
			get
			{
				return m_baseClassGuid;
			}
			set
			{
				m_baseClassGuid = value;
			}
		}

        public bool ShowRootItem
        {
            get
            {
                return m_showRootItem;
            }
            set
            {
                m_showRootItem = value;
            }
        }

        
        /// <summary>
        /// Width and Height are forwarded to the inner tree, so a size set on this control applies
        /// to the TreeView, which is rendered in place of an outer tag.
        /// </summary>
        public override Unit Width
        {
            get
            {
                return m_innerTree.Width;
            }
            set
            {
                m_innerTree.Width = value;
            }
        }

        public override Unit Height
        {
            get
            {
                return m_innerTree.Height;
            }
            set
            {
                m_innerTree.Height = value;
            }
        }

        public Guid[] RequiredPermissions
        {
            get
            {
                return m_requiredPermissions;
            }
            set
            {
                m_requiredPermissions = value;
            }
        }

        public string ClientSideOnNodeSelect
        {
            get
            {
                return m_clientSideOnNodeSelect;
            }
            set
            {
                m_clientSideOnNodeSelect = value;
            }
        }

        public string ClientSideOnNodeMouseDoubleClick
        {
            get
            {
                return m_clientSideOnNodeMouseDoubleClick;
            }
            set
            {
                m_clientSideOnNodeMouseDoubleClick = value;
            }
        }

        public string ClientSideOnTreeLoaded
        {
            get
            {
                return m_clientSideOnTreeLoaded;
            }
            set
            {
                m_clientSideOnTreeLoaded = value;
            }
        }
 
        protected string RequiredPermissionsString
        {
            get
            {
                return FormatGuidString(RequiredPermissions);
            }
        }

        /// <summary>
        /// Joins the item guids in list order, for example "guidA,guidB". An empty list gives "".
        /// </summary>
        protected string RootFoldersString
        {
            get
            {
                string v = "";
                for (int i = 0; i < RootFolders.Count; i++)
                {
                    if (v.Length != 0)
                    {
                        v += ",";
                    }
                    v += RootFolders[i].ItemGuid.ToString();
                }
                return v;
            }
        }

        /// <summary>
        /// Uses the same order as RootFoldersString, so the i-th tree guid belongs to the i-th root
        /// item guid.
        /// </summary>
        protected string TreeGuidsString
        {
            get
            {
                string v = "";
                for (int i = 0; i < RootFolders.Count; i++)
                {
                    if (v.Length != 0)
                    {
                        v += ",";
                    }
                    v += RootFolders[i].TreeGuid.ToString();
                }
                return v;
            }
        }

        /// <summary>
        /// Joins the permission guids with commas in the same way, giving "" for an empty array.
        /// </summary>
        protected string FormatGuidString(Guid[] items)
        {
            string v = "";
            for (int i = 0; i < items.Length; i++)
            {
                if (v.Length != 0)
                {
                    v += ",";
                }
                v += items[i].ToString();
            }
            return v;
        }

        /// <summary>
        /// Redirects the base class so that the TreeView is added to m_panelTree rather than
        /// directly to Controls.
        /// </summary>
        protected override ControlCollection AddTreeCollection
        {
            get
            {
                return m_panelTree.Controls;
            }
        }
		
        /// <summary>
        /// Both panels are added before base.CreateChildControls puts the tree into m_panelTree.
        /// The result is Controls = [tree panel, loading panel], with the tree inside the first.
        /// </summary>
        protected override void CreateChildControls()
        {
            m_panelTree.ID = "m_panelTree";
            Controls.Add(m_panelTree);

            m_panelLoading.ID = "m_panelLoading";
            Controls.Add(m_panelLoading);

            base.CreateChildControls();
        }

		public BrarezaCallbackItemTree()
		{
			m_rootFolders = GenericItemTreeCallback.AllRootFolders;
		}

        protected override void OnInit(EventArgs e)
        {
			base.OnInit(e);
			// These handlers are attached after base.OnInit, so the base Load handler runs first.
			// EnsureChildControls builds children only once, so the second call in
			// BrarezaCallbackItemTree_Load adds nothing.
			Load += new EventHandler(BrarezaCallbackItemTree_Load);
			PreRender += new EventHandler(BrarezaCallbackItemTree_PreRender);
        }

		private void BrarezaCallbackItemTree_PreRender(object sender, EventArgs e)
		{
			StringWriter sw = new StringWriter();
			sw.WriteLine("<script language='javascript'>");
 			// The localized loading text is escaped for a single-quoted JavaScript string literal.
 			sw.WriteLine("   var g_textLoading = '{0}';", JavascriptHelper.EscapeScriptString(_rm.GetString("loading")));
			sw.WriteLine("</script>");
			// The key includes ClientID, so every tree on a page registers its own block, and each
			// block assigns the same global g_textLoading.
			Page.ClientScript.RegisterClientScriptBlock(typeof(string), ClientID + "_baseScript", sw.ToString());

			// These keys are fixed, so each include appears once per page however many trees or
			// pickers register it.
			Page.ClientScript.RegisterClientScriptInclude("common.js", "/Brareza/TaskManagement/script/common.js?v=8.1.4511");
			Page.ClientScript.RegisterClientScriptInclude("arraylist.js", "/Brareza/TaskManagement/script/arraylist.js?v=8.1.4511");
			Page.ClientScript.RegisterClientScriptInclude("brarezaitemtree.js", "/Brareza/TaskManagement/script/brarezaitemtree.js?v=8.1.4511");
			Page.ClientScript.RegisterClientScriptInclude("XmlHttpHelpers.js", "/Brareza/TaskManagement/script/XmlHttpHelpers.js?v=8.1.4511");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// base.Render writes the children, that is the tree panel holding the TreeView and
			// then the loading panel, before the script.
			base.Render(writer);

			// The arguments fill placeholders {0} to {14} in the order listed, so the resource
			// string must use those indices. For example, {3} is the root item guids, {11} the
			// matching tree guids and {14} the CSRF token.
			writer.WriteLine(_rm.GetString("pagescript_nonlocalized"),
				ClientID,
				m_innerTree.ClientID,
				BaseClassGuid.ToString(),
				RootFoldersString,
				RequiredPermissionsString,
				ClientSideOnNodeSelect,
				ClientSideOnTreeLoaded,
				ClientSideOnNodeMouseDoubleClick,
				m_panelLoading.ClientID,
				m_panelTree.ClientID,
				_rm.GetString("loading"),
				TreeGuidsString,
				IncludeInterface,
				ExcludeInterface,
				CsrfToken.FullToken);
		}

		private void BrarezaCallbackItemTree_Load(object sender, EventArgs e)
		{
			EnsureChildControls();

			m_panelTree.Width = Unit.Percentage(100);
			m_panelTree.Height = Unit.Percentage(100);
			// This adds display="none" as an HTML attribute on the panel's tag, not as an entry in
			// its style collection.
			m_panelTree.Attributes.Add("display", "none");

			// The loading panel is given the same full size, so the two panels occupy the same
			// area.
			m_panelLoading.Width = Unit.Percentage(100);
			m_panelLoading.Height = Unit.Percentage(100);
		}
	}
}
