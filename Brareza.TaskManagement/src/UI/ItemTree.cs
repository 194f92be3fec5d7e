/*
 * Builds an in-memory tree of item nodes from a server-side tree and writes it out as XML in two
 * layouts. GenericItemTree.Load configures a TreeBuilder with SQL include and exclude filters,
 * permissions and a depth. It fetches a fragment below one root item, copies it recursively into
 * BrarezaItemTreeNode objects through LoadNode, and can sort every level with folders ahead of
 * leaves. Each node keeps its children in a BrarezaItemTreeNodeCollection, and the XML writers on
 * node and collection call each other to walk the whole tree depth-first. GetTreeNodeInfo reads
 * one item's image and folder flag straight from the database.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Resources;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Data.SqlClient;
using System.Collections;
using System.Data;
using Brareza.DotNetLib;
using Brareza.NS.ContextManagement;
using Brareza.TaskManagement.Common;
using Brareza.Common;
using Brareza.NS.Tree;
using Brareza.NS.Tree.Filters;
using Brareza.DotNetLib.Xml;
using Brareza.Common.Collections.Generic;


namespace Brareza.TaskManagement.UI
{
	/// <summary>
	/// One tree item with its identifier, display name, image, folder flag and children, marked
	/// serializable so a whole tree of these objects can be serialized together.
	/// </summary>
	[System.Serializable] 
	public class BrarezaItemTreeNode
	{
        //
        //  Serialized data
        //
        protected Guid          m_itemGuid;
        protected string        m_name;
        protected string        m_imageUrl;
        protected bool          m_isFolder; 
		/// <summary>
		/// Created with the object, so SubItems is never null after either constructor; there is no
		/// setter, so children change only through the collection.
		/// </summary>
		protected BrarezaItemTreeNodeCollection	m_subItems = new BrarezaItemTreeNodeCollection();

        public Guid ItemGuid
        {
            get {return m_itemGuid; }
            set {m_itemGuid = value; }
        }
        public string Name
        {
            get {return m_name; }
            set {m_name = value; }
        }
        public string ImageUrl
        {
            get {return m_imageUrl; }
            set {m_imageUrl = value; }
        }
        public bool IsFolder
        {
            get {return m_isFolder; }
            set {m_isFolder = value; }
        }
        public BrarezaItemTreeNodeCollection SubItems
        {
            get
            {
                return m_subItems;
            }
        }

        public BrarezaItemTreeNode()
        {
        }

        public BrarezaItemTreeNode(
            Guid        itemGuid, 
            string      name, 
            string      imageUrl, 
            bool        isFolder)
        {
            m_itemGuid   = itemGuid;
            m_name       = name;
            m_imageUrl   = imageUrl;
            m_isFolder   = isFolder;
        }

		public void ToXml(XmlTextWriter wr)
		{
			// Attributes are written first inside the node element, because XmlTextWriter accepts
			// attributes only before any child content.
			using (new ElementWriter(wr, "node"))
			{
                wr.WriteAttributeString("imageUrl", ImageUrl);
                // bool.ToString writes "True" or "False".
                wr.WriteAttributeString("isFolder", IsFolder.ToString());
                wr.WriteAttributeString("itemGuid", ItemGuid.ToString());
                // Only Name is passed through Escaping.Escape in this layout.
                wr.WriteAttributeString("name", Escaping.Escape(Name, EscapeFor.Xml));
                 
				// Children go inside a subnodes element, which is written even when there are no
				// children.
				SubItems.ToXml(wr);
			}
		}

        public void ToComponentArtXml(XmlTextWriter wr, string callbackUrlBase)
        {
            using (new ElementWriter(wr, "node"))
            {
                // Name goes in as it is, and WriteAttributeString escapes attribute characters
                // itself.
                wr.WriteAttributeString("Text", Name);
                wr.WriteAttributeString("Value", ItemGuid.ToString());
                wr.WriteAttributeString("ImageUrl", ImageUrl);
                // callbackUrlBase is a format string: with "tree.aspx?id={0}" a folder gets
                // "tree.aspx?id=" followed by its GUID. Without a {0} every folder gets the same
                // URL, and a stray brace makes String.Format throw.
                if ( IsFolder )
                    wr.WriteAttributeString("ContentCallbackUrl", String.Format (callbackUrlBase, ItemGuid));

                // Children are written directly inside this node, with no wrapper element.
                SubItems.ToComponentArtXml(wr, callbackUrlBase);
            }
        }
    }

    /// <summary>
    /// Typed list over CollectionBase's InnerList; Count and Clear come from the base class.
    /// </summary>
    public class BrarezaItemTreeNodeCollection : System.Collections.CollectionBase
    {
        // This allows you to actually index into the collection
        public BrarezaItemTreeNode this[int index]
        {
            get
            {
                return (BrarezaItemTreeNode)(InnerList[index]);
            }
            set
            {
                InnerList[index] = value;
            }
        }

        /// <summary>
        /// Returns the index the node was stored at; duplicates are accepted.
        /// </summary>
        public int Add(BrarezaItemTreeNode node)
        {
            return (InnerList.Add(node));
        }

        public void Remove(BrarezaItemTreeNode node)
        {
            // ArrayList.Remove drops the first matching entry and does nothing if the node is
            // absent.
            InnerList.Remove(node);
        }

        public void ToXml(XmlTextWriter wr)
        {
            int i;

            // Wraps the children in a subnodes element, matching the layout read by the node's
            // ToXml.
            using (new ElementWriter(wr, "subnodes"))
            {
                for (i = 0; i < Count; i++)
                {
                    this[i].ToXml(wr);
                }
            }
        }

        /// <summary>
        /// No wrapper element here, so the nodes come out as siblings inside whatever element the
        /// caller has open.
        /// </summary>
        public void ToComponentArtXml(XmlTextWriter wr, string callbackUrlBase)
        {
            int i;

            for (i = 0; i < Count; i++)
            {
                this[i].ToComponentArtXml(wr, callbackUrlBase);
            }
        }
    }

	public class GenericItemTree
	{
		/// <summary>
		/// Copies a builder node and its whole subtree depth-first; the recursion goes as deep as
		/// the fragment, which is at most the level count Load asked for.
		/// </summary>
		protected static void LoadNode(out BrarezaItemTreeNode node, Brareza.NS.Tree.TreeNode src)
		{
            node = new BrarezaItemTreeNode (
                         src.Id.EntityId, 
                         src.Name,
                         src.Image, 
                         src.IsFolder);
											
            BrarezaItemTreeNode childNode;
			// Children keep the order in which the source lists them.
			foreach (Brareza.NS.Tree.TreeNode childSrc in src.Children)
			{
                LoadNode (out childNode, childSrc);

				if (null != childNode)
					node.SubItems.Add(childNode);
			}
		}

        public static BrarezaItemTreeNode Load(
            NSTreeGuid treeGuid,
            string url,
            NSClassGuid includeBaseClassGuid,
            NSInterfaceGuid includeInterfaceGuid,
            NSInterfaceGuid excludeInterfaceGuid, 
            NSItemGuid rootItemGuid,
            Guid[] permissionGuids,
            bool removeEmptyFolders,
            bool singleLevelOnly,
            bool sorted)
		{
			BrarezaItemTreeNode retval = null;
			// Depth limit passed to RetrieveFragment: 256 levels normally, 1 when only the root's
			// direct children are wanted.
			int levels = 256;

			// A fresh Hashtable is passed on every call, so nothing is shared between loads
			// through that argument.
			TreeBuilder builder= TreeBuilder.GetBuilder(treeGuid.Guid, new System.Collections.Hashtable());
			if(removeEmptyFolders)
			{
				// Set only on request; otherwise the builder keeps its own HideOnEmptyMode.
				builder.HideOnEmptyMode = HideOnEmpty.Always;
			}


			if(singleLevelOnly)
				levels = 1;

			//
			//  Set up build filters
			//
			string includeQueryText = 
					"select i.[Guid] from [dbo].[ItemClass] i " +
					"join [dbo].[ClassBaseClass] c on c.[ClassGuid] = i.[ClassGuid] " +
						"and c.[BaseClassGuid] = '" + 
							includeBaseClassGuid + "' ";

			// The extra join narrows the set, so an item must both derive from the base class and
			// implement this interface.
			if(includeInterfaceGuid.IsNotEmpty())
			{
				includeQueryText +=
					"join [dbo].[ClassInterface] ci on ci.[ClassGuid] = c.[ClassGuid] " +
						"and ci.[InterfaceGuid] = '" +
							includeInterfaceGuid + "' ";
			}
			
			// An empty string stands for "no exclude filter" when no exclude interface is given.
			string excludeQueryText = String.Empty;
			if (excludeInterfaceGuid.IsNotEmpty())
			{
				excludeQueryText =
					"select i2.[Guid] from [dbo].[ItemClass] i2 " +
					"join [dbo].[ClassInterface] ci2 on ci2.[ClassGuid] = i2.[ClassGuid] " +
					"and ci2.[InterfaceGuid] = '" +
					excludeInterfaceGuid + "'";
			}

			QueryTreeFilter queryFilter = new QueryTreeFilter(includeQueryText, excludeQueryText, true);
			builder.Filters.Add(queryFilter);


			// Converting to a set collapses duplicate permission GUIDs.
			builder.Permissions = new Set<Guid>(permissionGuids);
			TreeFragment fragment = builder.RetrieveFragment(rootItemGuid.Guid, levels);

			// Only a root whose EntityId equals rootItemGuid is copied. If several match the last
			// one wins, and if none match, retval stays null and null is returned.
			foreach (Brareza.NS.Tree.TreeNode node in fragment.RootNodes)
			{
                    if(node.Id.EntityId == rootItemGuid.Guid)
                    {
                        LoadNode (out retval, node);
                    }
			}

            // Sorting starts at the root's children and recurses down from there; it is skipped
            // when nothing was loaded.
            if(sorted && null != retval)
            {
                Sort(retval.SubItems);
            }
			
			return retval;
		}

		/// <summary>
		/// Reorders one level in place with folders first and then leaves, each group by name:
		/// folders [Zeta, Alpha] and files [c, b] become Alpha, Zeta, b, c. Folder groups are
		/// sorted recursively.
		/// </summary>
		protected static void Sort(BrarezaItemTreeNodeCollection itemNodes)
        {
            // Separate the groups
            ArrayList    foldersName = new ArrayList();
            ArrayList    filesName = new ArrayList();
            ArrayList    folders = new ArrayList();
            ArrayList    files = new ArrayList();

            foreach (BrarezaItemTreeNode node in itemNodes)
            {
                // A node counts as a folder here only if it has children, so an empty folder is
                // sorted among the files and IsFolder is ignored.
                if (node.SubItems.Count > 0)
                {
                    //folder
                    foldersName.Add(node.Name);
                    folders.Add(node);
                    //Recurse...
                    Sort(node.SubItems);
                }
                else
                {
                    //file
                    filesName.Add(node.Name);
                    files.Add(node);

                }
            }

            // Sort the groups
            string[] foldersNameArray = (string[])foldersName.ToArray(typeof(string));
            BrarezaItemTreeNode[] foldersArray = (BrarezaItemTreeNode[])folders.ToArray(typeof(BrarezaItemTreeNode));
            // Sorts the names with the default culture-sensitive comparer and moves the nodes in
            // step with them; the sort is not stable, so nodes with equal names may swap.
            Array.Sort(foldersNameArray, foldersArray);

            string[] filesNameArray = (string[])filesName.ToArray(typeof(string));
            BrarezaItemTreeNode[] filesArray = (BrarezaItemTreeNode[])files.ToArray(typeof(BrarezaItemTreeNode));
            Array.Sort(filesNameArray, filesArray);


            // Clear the selected group and add sorted subItems
            itemNodes.Clear();
            foreach (BrarezaItemTreeNode item in foldersArray)
                itemNodes.Add(item);
            foreach (BrarezaItemTreeNode item in filesArray)
                itemNodes.Add(item);
        }

        /// <summary>
        /// Nodes with an empty GUID, such as the root built by GetTreeNodes, are left as they are;
        /// for any other node, ImageUrl and IsFolder are overwritten from the database.
        /// </summary>
        protected static void UpdateTreeNodeInfo(BrarezaItemTreeNode node)
        {
            if ( node.ItemGuid != Guid.Empty  )
            {
                bool isFolder;
                node.ImageUrl = GetTreeNodeInfo(node.ItemGuid, out isFolder);
                node.IsFolder = isFolder;
            }
        }

        public static string GetTreeNodeInfo(Guid itemGuid, out bool isFolder)
        {
            // These defaults, "" and false, are what the caller gets when the item has no
            // presentation row.
            isFolder = false;
            string retval = "";

            using(DatabaseContext context = DatabaseContext.GetContext())
            using(SqlCommand infoCmd = (SqlCommand)context.CreateCommand())
            {	
                // Joins the item's presentation and class rows; IsFolder is 1 when the class has a
                // ClassBaseClass row for the fixed base class GUID, and coalesce turns the missing
                // case into 0.
                infoCmd.CommandText = string.Format(@"
						select ip.[ImageUrl], coalesce( ( select 1
							from [dbo].[ClassBaseClass] cbc
							where cbc.[BaseClassGuid] = '740AFC8E-2C2D-487F-ABEE-48E920B7AE2A' and
								cbc.[ClassGuid] = i.[ClassGuid] ), 0 ) as IsFolder
							from [dbo].[ItemPresentation] ip
								join [dbo].[ItemClass] i on i.[Guid] = ip.[Guid]
							where ip.[Guid] = '{0}'",
                        itemGuid);

                using (SqlDataReader r = infoCmd.ExecuteReader())
                {
                    // Only the first row is read.
                    if (r.Read())
                    {
                        retval = r.GetString(0);
                        // Convert.ToInt32 accepts whatever integer type the column comes back as.
                        isFolder = (1 == Convert.ToInt32(r.GetValue(1)));                            
                    }
                }
            }

            return retval;
        }

        private static BrarezaItemTreeNode GetTreeNodes(XmlNodeList xmlList, bool singleLevelOnly)
        {
            // A synthetic container with an empty GUID and a null name, flagged as a folder, holds
            // the top-level elements.
            BrarezaItemTreeNode root = new BrarezaItemTreeNode();
            root.IsFolder = true;
            GetChildNodes(root, xmlList, singleLevelOnly);

            return root;
        }

        private static void GetChildNodes(BrarezaItemTreeNode parentNode, XmlNodeList xmlList, bool singleLevelOnly)
        {
            BrarezaItemTreeNode tmpNode;
            foreach (XmlNode xNode in xmlList)
            {
                // Each element needs guid, name and img attributes: a missing one makes the
                // indexer return null so InnerText throws, and a malformed guid makes the Guid
                // constructor throw FormatException.
                tmpNode = new BrarezaItemTreeNode ( 
                    new Guid (xNode.Attributes["guid"].InnerText),
                    xNode.Attributes["name"].InnerText, 
                    xNode.Attributes["img"].InnerText, 
                    xNode.HasChildNodes );

                // In single-level mode an element keeps its folder flag but its children are not
                // read.
                if (xNode.HasChildNodes && !singleLevelOnly)
                {
                    GetChildNodes(tmpNode, xNode.ChildNodes, singleLevelOnly);
                }

                parentNode.SubItems.Add(tmpNode);
            }
        }
	}

	/// <summary>
	/// Named tree identifiers of the NSTreeGuid type that Load takes as its first argument.
	/// </summary>
	public class Trees
	{
        public static readonly NSTreeGuid Tasks = new NSTreeGuid("e7d59624-359c-44c5-be2a-995ee4903800");
        public static readonly NSTreeGuid Resources = new NSTreeGuid("0136c3e7-1502-4c08-8d80-3f5c1787eb75");
        public static readonly NSTreeGuid Reports = new NSTreeGuid("8913a0c3-6408-41fd-9367-e179b8eaf8e3");
        public static readonly NSTreeGuid Configuration = new NSTreeGuid("a57fb0e9-0676-4e00-929a-6bb37dc1f888");
        public static readonly NSTreeGuid Shortcuts = new NSTreeGuid("bb095c12-8c5f-47ee-b558-060315c0f37c");
        public static readonly NSTreeGuid Policies = new NSTreeGuid("15ce669d-efdb-483b-9e2c-7e3aafc88093");		
	}
}
