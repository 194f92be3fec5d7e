using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Text;

using Brareza.NS;
using Brareza.WebControls;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Tree;
using System.ComponentModel;
using Brareza.Common;

namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// This tree view provider is used to retrieve and update the name/parent of tree view node item.
	/// It doesn't to support the GUI actions such as drag and drop.
	/// </summary>
	[System.Runtime.InteropServices.Guid("EDBC267C-392D-42f4-A990-0EA7485266B0")]
	public class NSTreeViewProvider : ITreeViewProvider
	{
		#region CONST VALUES

		private const string NodeIdFormatError = "The ID is not in the correct format for this data provider. A GUID was expected.";

		#endregion

		#region variables

		private Guid treeGuid;
		private IList<Guid> rootNodes;
		private bool showFoldersOnly;
		private Guid _selectedNodeGuid = Guid.Empty;
		#endregion variables

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="NSTreeViewProvider"/> class with no defined Tree Guid or Root Node.
		/// </summary>
		public NSTreeViewProvider()
		{
			this.TreeGuid = Guid.Empty;
			this.RootNodes = new List<Guid>();
			this.EscapeMode = EscapeFor.Html;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NSTreeViewProvider"/> class with the given tree Guid and root node.
		/// </summary>
		/// <param name="treeGuid">The tree GUID.</param>
		/// <param name="rootNode">The root node.</param>
		public NSTreeViewProvider( Guid treeGuid, Guid rootNode )
		{
			TreeGuid = treeGuid;
			RootNodes = new List<Guid>();
			this.EscapeMode = EscapeFor.Html;
			RootNodes.Add( rootNode );
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets or sets the SelectedNode's Guid.
		/// </summary>
		/// <value>The SelectedNode's Guid.</value>
		public virtual Guid SelectedNodeGuid
		{
			get { return _selectedNodeGuid; }
			set { _selectedNodeGuid = value; }
		}

		/// <summary>
		/// Gets or sets the tree guid.
		/// </summary>
		/// <value>The tree guid.</value>
		public virtual Guid TreeGuid
		{
			get { return treeGuid; }
			set { treeGuid = value; }
		}

		/// <summary>
		/// Gets or sets the root nodes.
		/// </summary>
		/// <value>
		/// The root nodes.
		/// </value>
		public virtual IList<Guid> RootNodes
		{
			get { return rootNodes; }
			set
			{
				if( value == null )
				{
					throw new ArgumentNullException( "value" );
				}
				rootNodes = value;
			}
		}

		/// <summary>
		/// Get or sets the values to return only folders or folders and files.
		/// </summary>
		/// <value>
		/// The value describes whether the provider should return 
		/// only folders or folders and files.
		/// </value>
		[Description( "If the the property is set to true,it returns the folders Only " )]
		[DefaultValue( false )]
		public virtual bool ShowFoldersOnly
		{
			get { return this.showFoldersOnly; }
			set { this.showFoldersOnly = value; }
		}

		/// <summary>
		/// Whether the displayed text should be escaped for Html or Javascript before being returned to the client.
		/// </summary>
		[DefaultValue( EscapeFor.Html )]
		public EscapeFor EscapeMode
		{
			get;
			set;
		}


		#endregion Properties

		#region ITreeViewProvider methods

		public virtual IList<ITreeViewNode> GetTreeNodes()
		{
			// Int32.MaxValue asks for the whole tree. Subtracting one in the overload cannot
			// overflow.
			return GetTreeNodes( Int32.MaxValue );
		}

		/// <summary>
		/// Returns an empty list, not null, when the builder produces no XML.
		/// </summary>
		public virtual IList<ITreeViewNode> GetTreeNodes( int depth )
		{
			IList<ITreeViewNode> list = new List<ITreeViewNode>();

			// GetNode counts depth from 0 (node without children), so one level is taken off here.
			// For example, GetTreeNodes(2) asks for depth 1: the root plus its direct children.
			ITreeViewNode node = GetNode( RootNodes, depth - 1 );

			if( node != null )
			{
				list.Add( node );
			}
			return list;
		}

		public virtual ITreeViewNode GetTreeNode( string nodeId, int depth )
		{
			Guid guid;
			if( !ProviderHelpers.TryParseGuid( nodeId, out guid ) )
			{
				throw new ArgumentException( NodeIdFormatError, "nodeId" );
			}
			// A depth of 0 is allowed and returns the node without its children.
			if( depth < 0 )
			{
				throw new ArgumentOutOfRangeException( "depth", "Must not be negative." );
			}

			IList<Guid> list = new List<Guid>();
			list.Add( new Guid( nodeId ) );

			return (TreeViewNodeClass)GetNode( list, depth );
		}

		public virtual void MoveTreeNode( string nodeId, string parentId )
		{
			Guid guid;
			if( !ProviderHelpers.TryParseGuid( nodeId, out guid ) )
			{
				throw new ArgumentException( NodeIdFormatError, "nodeId" );
			}

			Guid parent;
			if( !ProviderHelpers.TryParseGuid( parentId, out parent ) )
			{
				throw new ArgumentException( NodeIdFormatError, "parentId" );
			}
						
			Item item = null;
			if( Item.ItemInstalled( guid ) )
			{
				item = Item.GetItem( guid ) as Item;
				if( item == null || !item.CanModify() )
					item = null;
			}
			if( item == null )
			{
				throw new InvalidOperationException( "Cannot Move" );
			}
			item.MoveToFolder( parent );
		}

		public virtual void RenameTreeNode( string nodeId, string newName )
		{
			Guid guid;
			if( !ProviderHelpers.TryParseGuid( nodeId, out guid ) )
			{
				throw new ArgumentException( NodeIdFormatError, "nodeId" );
			}

			if( String.IsNullOrEmpty( newName ) )
			{
				throw new ArgumentException( "New name cannot be null or empty.", "newName" );
			}
			Item item = null;
			if( Item.ItemInstalled( guid ) )
			{
				item = Item.GetItem( guid ) as Item;
				if( item == null || !item.CanModify() )
					item = null;
			}
			if( item == null )
			{
				throw new InvalidOperationException( "Cannot Rename" );
			}
			// When the name is unchanged, Save is skipped.
			if( item.Name.CompareTo( newName ) != 0 )
			{
				item.Name = newName;
				item.Save();
			}
		}

		public virtual string CanRenameTreeNode( string nodeId, string newName )
		{
			Guid guid;
			if( !ProviderHelpers.TryParseGuid( nodeId, out guid ) )
			{
				throw new ArgumentException( NodeIdFormatError, "nodeId" );
			}
			// A non-empty return value refuses the action, and String.Empty allows it. This check
			// does not call ItemInstalled before GetItem.
			Item item = Item.GetItem( guid ) as Item;
			if( item != null && item.CanModify() )
			{
				return String.Empty;
			}
			return "Cannot Rename";
		}

		public virtual string CanMoveTreeNode( string nodeId, string targetId )
		{
			Guid guid;
			if( !ProviderHelpers.TryParseGuid( nodeId, out guid ) )
			{
				throw new ArgumentException( NodeIdFormatError, "nodeId" );
			}
			Item item = Item.GetItem( guid ) as Item;
			if( item != null && item.CanModify() )
			{
				return String.Empty;
			}
			return "Cannot Rename";
		}
		#endregion ITreeViewProvider methods

		#region Protected methods

		/// <summary>
		/// Gets the node.
		/// </summary>
		/// <param name="nodesList">The nodes GUID list.</param>
		/// <param name="depth">The depth.  When 0 the node is returned but without its children.  When 1, the node and its children are returned.</param>
		/// <returns></returns>
		protected virtual ITreeViewNode GetNode( IList<Guid> nodesList, int depth )
		{
			// The builder is looked up before TreeGuid is checked. With an empty TreeGuid the
			// method always ends in the exception below.
			TreeBuilder builder = TreeBuilder.GetBuilder( TreeGuid, new Hashtable() );

			if( TreeGuid != Guid.Empty && builder != null )
			{
				TreeFragment fragment;
				// An empty RootNodes list makes the builder choose its own root fragment.
				if( nodesList.Count > 0 )
				{
					fragment = builder.RetrieveFragment( nodesList, depth );
				}
				else
				{
					fragment = builder.RetrieveFragment( depth );
				}
				StringBuilder sw = new StringBuilder();
				XmlWriter myWriter =XmlWriter.Create(sw);
				fragment.OldWriteXml(myWriter);
				myWriter.Close();
				string xml = sw.ToString();	
	
				if( string.IsNullOrEmpty( xml ) )
				{
					return null;
				}

				XmlDocument dom = new XmlDocument();
				dom.LoadXml( xml );
				// The fragment must have a single root "node" element. That root must carry the
				// expanded, guid, img and name attributes, while AddNode tolerates a missing
				// expanded attribute.
				XmlElement nodeElement = (XmlElement)dom.SelectSingleNode("node");
				
				TreeViewNodeClass node = new TreeViewNodeClass();
				node.Expanded = bool.Parse( nodeElement.Attributes["expanded"].Value );
				node.Id = nodeElement.Attributes["guid"].Value;
				node.ImageUrl = nodeElement.Attributes["img"].Value;
				// The root name passes through Escaping like the child names.
				node.Text = Escaping.Escape( nodeElement.Attributes["name"].Value, EscapeMode );

				foreach( XmlElement child in nodeElement.ChildNodes )
				{
					this.AddNode( child, node );
				}
				return node;
			}
			else
			{
				throw new Exception( "You must set a TreeGuid." );
			}
		}

		/// <summary>
		/// Adds a XmlElement Node.
		/// </summary>
		/// <param name="child"> XmlElement node.</param>
		/// <param name="node">TreeViewNodeClass node.</param>
		protected virtual void AddNode( XmlElement child, ITreeViewNode node )
		{
			TreeViewNodeClass newNode = new TreeViewNodeClass();

			if( child.Attributes["expanded"] != null )
			{
				newNode.Expanded = bool.Parse( child.Attributes["expanded"].Value );
			}

			newNode.Id = child.Attributes["guid"].Value;
			newNode.ImageUrl = child.Attributes["img"].Value;

			// Escape the node name before returning to the client.
			newNode.Text = Escaping.Escape( child.Attributes["name"].Value, EscapeMode );

			if( SelectedNodeGuid != Guid.Empty )
			{
				// The match ignores case because Id holds the GUID text as the XML supplies it.
				if( newNode.Id.Equals( SelectedNodeGuid.ToString(), StringComparison.OrdinalIgnoreCase ) )
				{
					newNode.Selected = true;
				}
			}

			// When ShowFoldersOnly is set, every child needs an isFolder attribute. A skipped
			// node's descendants are still attached to it, so they never reach the returned tree.
			if( !showFoldersOnly || child.Attributes["isFolder"].Value == "true" )
			{
				node.ChildNodes.Add( newNode );
			}

			foreach( XmlElement childInChild in child.ChildNodes )
			{
				this.AddNode( childInChild, newNode );
			}
		}

		#endregion Protected methods
	}

	#region QueryTreeView
	/// <remarks>
	/// This data provider is used for the tree that is created from a Query.
	/// 1). It builds the Tree from a Query Table.
	/// </remarks>
	public class QueryTreeViewProvider : NSTreeViewProvider
	{
		#region Variable
		private string m_treeSqlQuery = string.Empty;
		#endregion Variable

		public QueryTreeViewProvider() : base() { }
		public QueryTreeViewProvider(string strSql)
			: base()
		{
			this.m_treeSqlQuery = strSql;
		}

		#region Properties

		public virtual string TreeSqlQuery
		{
			get { return this.m_treeSqlQuery; }
			set { this.m_treeSqlQuery = value; }
		}

		#endregion Properties

		/// <summary>
		/// Gets the node.
		/// </summary>
		/// <param name="nodesList">The nodes GUID list.</param>
		/// <param name="depth">Not used in this Override version.</param>
		/// <returns></returns>
		/// <remarks>
		/// 1). this Function use TreeSqlQuery to build the tree Nodes.
		/// </remarks>
		protected override ITreeViewNode GetNode(IList<Guid> nodesList, int depth)
		{
			// nodesList and depth are ignored, and the whole tree is rebuilt from the query on
			// every call.
			return BuildNodesFromQuery(this.TreeSqlQuery);
		}

		#region Build Nodes Helper Methods
		private TreeViewNodeClass BuildNodesFromQuery(string sqlQuery)
		{
			// This tests the property, not the parameter. GetNode passes the property, so both
			// hold the same value.
			if (!string.IsNullOrEmpty(this.TreeSqlQuery))
			{
				TreeViewNodeClass node = new TreeViewNodeClass();

				// Request the culture from the request
				string culture = CultureContext.GetEffectiveCulture();

				DataTable treeTable = null;
					using (DatabaseContext context = DatabaseContext.GetContext())
					{
						System.Data.SqlClient.SqlCommand command = (System.Data.SqlClient.SqlCommand)context.CreateCommand(sqlQuery);
						System.Data.IDbDataAdapter adapter = context.CreateDataAdapter(command);
	
						DataSet set = new DataSet();
						adapter.Fill(set);
						// Only the first result table is used. Columns are read by position (0
						// GUID, 2 name, 3 image URL), and a column named ParentFolderGuid must
						// exist for the filters.
						treeTable = set.Tables[0];

					}

				if (treeTable != null)
				{

					//Build Nodes for the Tree from the TreeDataTable
					string myfilter = "ParentFolderGuid = '{0}'";
					string filter;

					// The root is the first row whose ParentFolderGuid is the empty GUID, and any
					// other such rows are ignored. With no such row, a node with no Id or text is
					// returned.
					Guid parent = System.Guid.Empty;
					filter = string.Format(myfilter, parent.ToString());
					DataRow[] dr = treeTable.Select(filter);

					#region Resolve root

					if (dr.Length > 0)
					{
						DataRow drFirst = dr[0];
						Guid guid = new Guid(drFirst[0].ToString());
						node.Id = guid.ToString();
						node.Text = drFirst[2].ToString();
						node.ImageUrl = drFirst[3].ToString();

						filter = string.Format("ParentFolderGuid = '{0}'", guid);
						dr = treeTable.Select(filter);
						// A node is shown expanded exactly when it has child rows.
						node.Expanded = (dr.Length > 0);

						for (int i = 0; i < dr.Length; i++)
						{
							drFirst = dr[i];
							this.AddNodeFromQuery(node, drFirst, treeTable);
						}
					}
					#endregion

					EventLog.ReportVerbose("finish create node for the Query.");
				}

				return node;

			}
			else
			{
				throw new Exception("You must privide Sql query to build a tree for QueryTreeViewProvider.");
			}
		}

		/// <summary>
		/// Recursion depth equals the tree depth, so the parent links in the table must form a
		/// tree.
		/// </summary>
		private void AddNodeFromQuery(TreeViewNodeClass node, DataRow row, DataTable treeTable)
		{
			TreeViewNodeClass newNode = new TreeViewNodeClass();

			Guid guid = new Guid(row[0].ToString());
			newNode.Id = guid.ToString();
			newNode.Text = row[2].ToString();
			newNode.ImageUrl = row[3].ToString();

			string filter = string.Format("ParentFolderGuid = '{0}'", guid);
			DataRow[] dr = treeTable.Select(filter);

			newNode.Expanded = (dr.Length > 0);

			node.ChildNodes.Add(newNode);

			for (int i = 0; i < dr.Length; i++)
			{
				row = dr[i];

				this.AddNodeFromQuery(newNode, row, treeTable);
			}
		}

		#endregion Build Nodes Helper Methods

	}
	#endregion QueryTreeView

}
