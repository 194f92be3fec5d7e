using System;
using System.Collections.Generic;
using Brareza.WebControls;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.UI.DataProviders;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.AssetContractCommon.Utilities;
using System.Data;
using Brareza.NS.Logging;
using Brareza.NS.ContextManagement;
using System.Data.SqlClient;

namespace Brareza.AssetContractCommon.DataProviders
{
	/// <summary>
	/// This class is used to generate the TreeView for the ResourceType<BR></BR> 
	/// </summary>
	public class ResourceTypeHierarchyProvider : NSTreeViewProvider
	{
		#region Localization strings
		protected ResourceTypeHierarchyProviderStrings m_ResMgr = new ResourceTypeHierarchyProviderStrings();

		protected class ResourceTypeHierarchyProviderStrings : BrarezaResourceManager
		{
			public ResourceTypeHierarchyProviderStrings() : base (typeof (ResourceTypeHierarchyProvider)) {}

			public string ROOTNODELOCATION
			{
				get {return GetString("pageStringLocalization1.ls.rootnodelocation");}
			}

			public string ROOTNODEDEPARTMENT
			{
				get {return GetString("pageStringLocalization1.ls.rootnodedepartment");}
			}

            public string ROOTNODECOSTCENTER
            {
                get { return GetString("pageStringLocalization1.ls.rootnodecostcenter"); }
            }

			public string ERRORLOADINGTREE
			{
				get {return GetString("pageStringLocalization1.ls.errorloadingtree");}
			}
		}
		#endregion

		/// <summary>Default image for tree nodes</summary>
		private const string constDefaultImage = "/Brareza/images/icn20Folder.gif";
		/// <summary>The type of resource we want to build the tree</summary>
		private Guid m_ResourceTypeGuid;

		///<summary>This property is the type of resource we want to build the tree</summary>
		public Guid ResourceTypeGuid
		{
			get { return m_ResourceTypeGuid; }
			set { m_ResourceTypeGuid = value; }
		}

        /// <summary>Allow to provide a custom sqlQuery instead ofthe default stored procedure</summary>
        private string m_treeSqlQuery = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public ResourceTypeHierarchyProvider()
		{
		}

        /// <summary>
        /// Constructor with custom query
        /// </summary>
        /// <param name="strSql"></param>
        public ResourceTypeHierarchyProvider(string strSql)
        {
            // A query given here builds the tree in place of the default procedure.
            m_treeSqlQuery = strSql;
        }
  
		/// <summary>
		/// IDataTreeViewProvider implementation
		/// </summary>
		/// <param name="nodesList">a list of nodes altready expanded</param>
		/// <param name="depth">number of node on the path of guid are expanded</param>
		protected override ITreeViewNode GetNode(IList<Guid> nodesList, int depth)
		{
            TreeViewNode rootNode = new TreeViewNode();
            Guid rootGuid = Guid.Empty;
            // The root Id is the empty Guid in braces ("B") format, e.g.
            // "{00000000-0000-0000-0000-000000000000}".
            string rootStringGuid = rootGuid.ToString("B");

            try
			{
				if (!String.IsNullOrEmpty(m_treeSqlQuery))
					return BuildNodesFromQuery(m_treeSqlQuery);
				string rootText = String.Empty;
				// An unknown resource type leaves the root title empty, and the tree is still
				// built.
				if (ResourceTypeGuid == GeneralConstants.constLocationTypeGuid)
				{
					rootText = m_ResMgr.ROOTNODELOCATION;
				}
                else if (ResourceTypeGuid == GeneralConstants.constDepartmentTypeGuid)
                {
                    rootText = m_ResMgr.ROOTNODEDEPARTMENT;
                }
                else if (ResourceTypeGuid == GeneralConstants.constCostCenterTypeGuid)
                {
                    rootText = m_ResMgr.ROOTNODECOSTCENTER;
                }

				// Validate if the user has access rights to see Resources of the selected ResourceType
				string strSecurityFilter = SecurityMonitor.GetAccessDeniedSql();

				List< Brareza.AssetContractCommon.DataAccessLayer.AssetTreeNode > treeTable;

				// With no filter an empty string is passed in place of null, so the procedure
				// always gets a string argument.
				if(strSecurityFilter == null)
				{
					treeTable = AssetPickerTreeDAL.Instance.spAssetHierarchyTree(ResourceTypeGuid, String.Empty);
				}
				else
				{
					treeTable = AssetPickerTreeDAL.Instance.spAssetHierarchyTree(ResourceTypeGuid, strSecurityFilter);
				}
								
				// Rows from spAssetHierarchyTree start at level 2, so a first row at level 2
				// attaches straight under the synthetic root; a deeper level pushes the previous
				// node as the new parent.
				int prevLevel = 2;
				TreeViewNode prevParentNode = null;
				// a stack is used to keep track of the parent of the current node
				// by comparing the level of each node we can determine our parent is the last
				// pushed node into the stack or we need to pop the last node
									
				Stack<TreeViewNode> nodeStack = new Stack<TreeViewNode>();

				rootNode.Id = rootStringGuid;
				rootNode.Text = rootText;
				rootNode.ImageUrl = constDefaultImage;
				rootNode.Expanded = true;
				rootNode.ShowCheckBox = false;
				prevParentNode = rootNode;
				nodeStack.Push(prevParentNode);
				TreeViewNode prevNode = rootNode;
				
				foreach(AssetTreeNode row in treeTable)
				{
                    // A row the user cannot read gets no node, but its level is still followed and
                    // its parent stands in for it, so readable rows under it attach to their nearest
                    // readable ancestor.
                    bool canRead = SecurityAssistant.CurrentUserHasReadAccess(row.Guid);
                    int level = row.Level;
                    object image = row.Image;
                    string picName = (image == null) ? constDefaultImage : image.ToString();
                    // Icons are always served as .gif, so any .png name from the data is
                    // rewritten. The default image is already a .gif and is unaffected.
                    picName = picName.Replace(".png", ".gif");
                    TreeViewNode node = new TreeViewNode();
                    node.Id = row.Guid.ToString();
                    node.Text = row.Name;
                    node.ImageUrl = picName;
                    
                    
                    node.Selectable = true;
                    
                    if (level > prevLevel)
                    {
                        nodeStack.Push(prevNode);
                        prevParentNode = prevNode;
                    }
                    else if (level < prevLevel)
                    {
                        if (nodeStack.Count > 0)
                        {

                            // Pops until the stack holds fewer entries than the new level, so
                            // for a row at level 2 at most one entry survives and it becomes
                            // the parent. The stack can empty out, which is why the root is
                            // restored below.
                            while (nodeStack.Count >= level)
                            {
                                nodeStack.Pop();
                            }

                            if (nodeStack.Count > 0)
                            {
                                prevParentNode = nodeStack.Peek();
                            }
                            else
                            {
                                prevParentNode = rootNode;
                            }
                        }
                        // special case when a node at the same level is the child
                        // of the root node
                        if (prevParentNode != null)
                        {
                            // A parent whose Id is the empty Guid string is swapped for
                            // rootNode itself. Note rootNode.Id uses the "B" format, so the
                            // root does not match this comparison.
                            prevParentNode = (prevParentNode.Id == Guid.Empty.ToString()) ? rootNode : prevParentNode;
                        }
                    }
                    // Each node here is freshly created and never pushed before this check, so
                    // the check never blocks the add of a readable row.
                    if (canRead && !nodeStack.Contains(node))
                    {
                        prevParentNode.ChildNodes.Add(node);
                    }
                    prevLevel = level;
                    prevNode = canRead ? node : prevParentNode;
				}

			}
			catch (Exception e)
			{
				// Any failure while loading or building is rethrown with a localized message,
				// keeping the original as the inner exception.
				throw new BrireRenException(m_ResMgr.ERRORLOADINGTREE, e);
			}

			return rootNode;
		}

		/// <summary>
		/// Load and build the node treeview from the data readed from the result of a sql  query
		/// </summary>
		/// <param name="strSql">Sql query to generate the info of the data to build the treeview</param>
		private TreeViewNodeClass BuildNodesFromQuery(string sqlQuery)
		{
			// The guard tests TreeSqlQuery, which always returns a non-empty exec string, so the
			// check passes whatever sqlQuery holds.
			if (!String.IsNullOrEmpty(TreeSqlQuery))
			{
				TreeViewNodeClass rootNode = new TreeViewNodeClass();

				CultureContext.GetEffectiveCulture();

				System.Data.DataTable treeTable = null;

				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlCommand cmd;
					cmd = (SqlCommand)context.CreateCommand(sqlQuery);

					IDbDataAdapter da = context.CreateDataAdapter(cmd);

					DataSet ds = new DataSet();
					da.Fill(ds);

					treeTable = ds.Tables[0];
				}

				if (treeTable != null)
				{
					// first of all search for root folder (the one that doesn't have any ParentFolder)
					string filterExp = "Path = '{0}'";
					filterExp = String.Format(filterExp, Guid.Empty.ToString());
					System.Data.DataRow[] found = treeTable.Select(filterExp);
					// With no root row, an empty node with no Id or text is returned.
					if ( found.Length > 0 )
					{
						// get root node and build the rest of the tree using the info of his childs
						System.Data.DataRow row = found[0];
						Guid parentGuid = new Guid(row[0].ToString());

						rootNode.Id = parentGuid.ToString();

						if (ResourceTypeGuid == GeneralConstants.constLocationTypeGuid)
						{
							rootNode.Text = m_ResMgr.ROOTNODELOCATION;
						}
						else
						{
							if (ResourceTypeGuid == GeneralConstants.constDepartmentTypeGuid)
							{
								rootNode.Text = m_ResMgr.ROOTNODEDEPARTMENT;
							}
                            else if (ResourceTypeGuid == GeneralConstants.constCostCenterTypeGuid)
                            {
                                rootNode.Text = m_ResMgr.ROOTNODECOSTCENTER;
                            }
							else
							{
								rootNode.Text = String.Empty;
							}
						}
						rootNode.ImageUrl = row[3].ToString();
						filterExp = String.Format("ParentFolderGuid = '{0}'", parentGuid);

						// add childs
						found = treeTable.Select(filterExp);
						// A node is expanded only when at least one row names it as
						// ParentFolderGuid.
						rootNode.Expanded = found.Length > 0 ? true : false;
						for (int i = 0; i < found.Length; i++)
						{
							row = found[i];
							AddNodeFromQuery(rootNode, row, treeTable);
						}
					}
						
					EventLog.ReportVerbose("finish create node for the Query.");
				}

				return rootNode;
			}
			else
			{
				throw new Exception("You must privide Sql query to build a tree for QueryTreeViewProvider.");
			}
		}
		/// <summary>
		/// Add the the rest ot the tree to the root node
		/// </summary>
		/// <param name="node">root node to start adding child nodes</param>
		/// <param name="row">row info of the node to create</param>
		/// <param name="treeTable">table with all data of the folders to build the tree</param>
		private void AddNodeFromQuery(TreeViewNodeClass node, DataRow row, DataTable treeTable)
		{
			TreeViewNodeClass thisNode = new TreeViewNodeClass();
			Guid currentFolder = new Guid(row[0].ToString());
			thisNode.Id = currentFolder.ToString();
			// Column 2 holds the display name.
			thisNode.Text = row[2].ToString();
			thisNode.ImageUrl = row[3].ToString();

			// Each level rescans the whole table with Select, so building costs one scan per node.
			// A cycle in the ParentFolderGuid links would recurse without end.
			string filterExp = String.Format("ParentFolderGuid = '{0}'", currentFolder);
			System.Data.DataRow[] found = treeTable.Select(filterExp);
			thisNode.Expanded = found.Length > 0 ? true : false;

			node.ChildNodes.Add(thisNode);
			for (int i = 0; i < found.Length; i++)
			{
				row = found[i];
				AddNodeFromQuery(thisNode, row, treeTable);
			}
		}

		/// <summary>
		/// Build the Query for the tree view.
		/// </summary>
		public string TreeSqlQuery
		{
            get
            {
                string strSecurityFilter = SecurityMonitor.GetAccessDeniedSql();
                // Single quotes are doubled so the filter stays inside its quoted T-SQL literal,
                // e.g. a='x' becomes a=''x''.
                strSecurityFilter = (strSecurityFilter ?? string.Empty).Replace("'", @"''");
                // The result is rebuilt on each read from the current user's filter and
                // ResourceTypeGuid, e.g. exec spAssetHierarchyTree '<guid>', ''.
                return string.Format("exec spAssetHierarchyTree '{0}', '{1}'", ResourceTypeGuid.ToString(), strSecurityFilter ?? string.Empty);
            }
		}
	}
}
