/*
 * An item tree filled on the server. When RootFolderGuid is empty, the public LoadTree loads four
 * fixed trees, each from its own root item; otherwise it loads one tree from TreeGuid and
 * RootFolderGuid. Each load asks GenericItemTree.Load for the item hierarchy filtered by base
 * class, include and exclude interfaces and required permissions. The result is copied recursively
 * into TreeViewNodes, with each item's name as text and its item guid as value.
 * CreateChildControls adds an InitializedViewControl after the tree.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;

using ComponentArt.Web.UI;
using Brareza.DotNetLib;
using Brareza.DotNetLib.UI;
using Brareza.DotNetLib.UI.Web;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.TaskManagement.Common;
using Brareza.NS.Utilities;
using Brareza.NS.Security;

namespace Brareza.TaskManagement.UI.Controls
{
 	public class BrarezaItemTree : BrarezaBaseTreeView
 	{

		protected bool m_showRootItem = true;
 		protected NSItemGuid m_rootFolderGuid = NSItemGuid.EmptyItem;
		protected NSTreeGuid m_treeGuid = NSTreeGuid.EmptyTree;
		protected NSClassGuid m_baseClassGuid = NSClassGuid.EmptyClass;
 		protected InitializedViewControl m_initialized = new InitializedViewControl();
 		protected Guid[] m_requiredPermissions = new Guid[] { SecurityPermissionConstant.Read };
        protected NSInterfaceGuid m_includeInterfaceGuid = NSInterfaceGuid.EmptyInterface;
 		protected NSInterfaceGuid m_excludeInterfaceGuid = NSInterfaceGuid.EmptyInterface;
		/// <summary>
		/// Child controls are ensured first, so reading the count before the page has created them
		/// still works. Only top-level nodes are counted.
		/// </summary>
		public int NodeCount
		{
			get
			{
				EnsureChildControls();
				return m_innerTree.Nodes.Count;
			}
		}

		public NSItemGuid RootFolderGuid
		{
			get
			{
				return m_rootFolderGuid;
			}
			set
			{
				m_rootFolderGuid = value;
			}
		}

		public NSTreeGuid TreeGuid
		{
			get
			{
				return m_treeGuid;
			}
			set
			{
				m_treeGuid = value;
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

		public NSInterfaceGuid IncludeInterfaceGuid
		{
			get
			{
				return m_includeInterfaceGuid;
			}
			set
			{
				m_includeInterfaceGuid = value;
			}
		}

		public NSInterfaceGuid ExcludeInterfaceGuid
		{
			get
			{
				return m_excludeInterfaceGuid;
			}
			set
			{
				m_excludeInterfaceGuid = value;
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
		
        protected override void CreateChildControls()
        {
 			base.CreateChildControls();
 			Controls.Add(m_initialized);
        }

        /// <summary>
        /// Recurses once per nesting level of the items, giving every node its item guid string as
        /// Value, so a selected node maps back to its item.
        /// </summary>
        protected void LoadTreeSubNodes(TreeViewNodeCollection baseTreeNodes, BrarezaItemTreeNodeCollection itemNodes)
        {
 			foreach (BrarezaItemTreeNode itemNode in itemNodes)
 			{
				TreeViewNode newTreeNode = new TreeViewNode();
				newTreeNode.Text = itemNode.Name;
 				newTreeNode.Value = itemNode.ItemGuid.ToString();
 				newTreeNode.ImageUrl = itemNode.ImageUrl;
 				baseTreeNodes.Add(newTreeNode);
 				LoadTreeSubNodes(newTreeNode.Nodes, itemNode.SubItems);
 			}
        }

        protected void LoadTree(NSTreeGuid treeGuid, NSItemGuid rootItemGuid)
        {
			BrarezaItemTreeNode tree = GenericItemTree.Load(
				treeGuid, 
 				string.Empty, 
				BaseClassGuid,
 				IncludeInterfaceGuid,
 				ExcludeInterfaceGuid,
 				rootItemGuid, 
				m_requiredPermissions,
				/* include root item */ true,
 				/* include folders */ false,
 				/* get down the tree */ true);

			// A null result adds no nodes.
			if (tree != null)
            {
                if (this.ShowRootItem)
                {
                    // With ShowRootItem set, the root appears only if it has at least one child,
                    // so an empty root shows nothing. Without it, the children go straight to the
                    // top level.
                    if (tree.SubItems.Count != 0)
                    {
                        TreeViewNode newNode = new TreeViewNode();
                        newNode.Text = tree.Name;
                        newNode.Value = tree.ItemGuid.ToString();
                        newNode.ImageUrl = tree.ImageUrl;

                        this.InnerTree.Nodes.Add(newNode);
                        this.LoadTreeSubNodes(newNode.Nodes, tree.SubItems);
                    }
                }
                else
                {
                    this.LoadTreeSubNodes(m_innerTree.Nodes, tree.SubItems);
                }
            }
        }

			
		public void LoadTree()
        {
            // The tree is put into the control hierarchy before nodes are added to it.
            this.EnsureChildControls();
			// When the root guid is empty, TreeGuid is not used and the four fixed trees are
			// loaded instead.
			if (RootFolderGuid.IsEmpty())
			{
				LoadAllTrees();
			}
			else
            {
				LoadTree(TreeGuid, RootFolderGuid);
			}
        }

		protected void LoadAllTrees()
		{
			// Each call appends to the same top-level collection, so the trees appear in this
			// order. Calling LoadTree a second time adds the nodes again.
			LoadTree(Trees.Tasks, new NSItemGuid("297171fd-395f-41d8-a482-ea4271bc9572"));
			LoadTree(Trees.Resources, new NSItemGuid("fec994ae-1787-44c2-b5ec-e94d210838c9"));
			LoadTree(Trees.Configuration, new NSItemGuid("5d9e00c1-146f-478b-a94d-ccbbe89e0347"));
			LoadTree(Trees.Reports, new NSItemGuid("4d4d03c6-cb51-4502-886f-13f756198b1b"));
		}

        /// <summary>
        /// Loading the page creates the child controls but adds no nodes; nodes appear only after
        /// LoadTree is called.
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
 			base.OnLoad(e);
			this.EnsureChildControls();
        }
    }
}
