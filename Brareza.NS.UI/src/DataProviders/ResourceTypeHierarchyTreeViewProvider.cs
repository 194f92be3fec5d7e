using System;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Web.UI;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.DataAccessLayer;
using Brareza.WebControls;


namespace Brareza.NS.UI.DataProviders
{
	/// <summary>
	/// Summary description for ResourceTypeHierarchyTreeViewProvider.
	/// </summary>
	[Guid( "761C949F-C79E-4f88-9F0F-9155BAF28B40" )]
	public class ResourceTypeHierarchyTreeViewProvider : ITreeViewProvider
	{
		#region Instance members
		private ITreeViewNode	m_Tree;
		private BrarezaResourceManager m_resMgr;
		#endregion

		#region Public interface
		#region Read-Only properties
		private BrarezaResourceManager ResMgr
		{
			get
			{
				lock( this )
				{
                    if( m_resMgr == null )
					{
						m_resMgr = new BrarezaResourceManager( MethodInfo.GetCurrentMethod().ReflectedType );
					}
					return m_resMgr;
				}
			}
		}
		#endregion

		/// <summary>
		/// This API is not implemented
		/// </summary>
		public virtual string CanMoveTreeNode(string nodeId, string newName)
		{
			throw new InvalidOperationException("this feature has not been implemented");
		}
		/// <summary>
		/// This API is not implemented
		/// </summary>
		public virtual string CanRenameTreeNode(string nodeId, string targetId)
		{
			throw new InvalidOperationException("this feature has not been implemented");
		}

		/// <summary>
		/// This API is not implemented
		/// </summary>
		public virtual ITreeViewNode GetTreeNode( string nodeId, int depth)
		{
			throw new InvalidOperationException("this feature has not been implemented");
		}

		/// <summary>
		/// Tree is null when the root and all of its descendants are unreadable, and the list then
		/// holds a single null entry.
		/// </summary>
		public virtual IList<ITreeViewNode> GetTreeNodes(int depth)
		{
			// we will only return 1 tree for this provider
			return new List<ITreeViewNode>() { Tree };
		}
		public virtual IList<ITreeViewNode> GetTreeNodes()
		{
			return this.GetTreeNodes( Int32.MaxValue );
		}

		/// <summary>
		/// This API is not implemented
		/// </summary>
		public virtual void MoveTreeNode(string nodeId, string targetId)
		{
			throw new InvalidOperationException("this feature has not been implemented");
		}

		/// <summary>
		/// This API is not implemented
		/// </summary>
		public virtual void RenameTreeNode(string nodeId, string newName)
		{
			throw new InvalidOperationException("this feature has not been implemented");
		}

		
		public virtual ITreeViewNode Tree
		{
			get 
			{
				return m_Tree;
			}
		}
		#endregion

		#region private/protected methods

		private bool m_includeHiddenResType = true;
		private Guid _selectedNode = Guid.Empty;

		#region Constructor
		public ResourceTypeHierarchyTreeViewProvider()
		{
            GenerateTree();
		}
		public ResourceTypeHierarchyTreeViewProvider( Guid selectedNode )
		{
			_selectedNode = selectedNode;
			GenerateTree();
		}
		public ResourceTypeHierarchyTreeViewProvider( bool includeHiddenResType )
		{
            m_includeHiddenResType = includeHiddenResType;
            GenerateTree();
        }
		#endregion
		/// <summary>
		/// Builds the tree once, at construction. Unreadable nodes stay only if some descendant is
		/// readable, and they are shown with a generic label instead of their name.
		/// </summary>
		protected virtual void GenerateTree()
		{
			DataTable dt = ResourceManagementDataAccessLayer.Instance.spGetResourceTypeHierarchy( CultureInfo.CurrentUICulture.Name, m_includeHiddenResType );

			TreeViewNodeClass treeNode = new TreeViewNodeClass( );
			// get the root 
			DataRow[] rows = dt.Select( "Guid = '4E638FC6-0DE4-4EA1-AEB9-D5D1E14A124F'" );
			// rows[0] assumes the fixed root row exists in the hierarchy, otherwise this throws
			// IndexOutOfRange.
			treeNode.Id = rows[0]["Guid"].ToString();
			string title = Item.GetName((Guid)rows[0]["Guid"]);
			if( string.IsNullOrEmpty( title ) )
			{
				title = rows[0]["Name"].ToString();
			}
			System.Guid currentNode; 
			if( _selectedNode != System.Guid.Empty )
			{
				try
				{
					currentNode = new System.Guid( treeNode.Id );
                    
					// this is the selected node
					if( currentNode == _selectedNode )
					{
						treeNode.Selected = true;
					}
				}
				catch
				{
				}
			}

			treeNode.Text = title;
			treeNode.ImageUrl = rows[0]["ImageUrl"].ToString();
			treeNode.Expanded = true;

			Guid nodeGuid = new Guid( treeNode.Id );

			// only readable nodes should be expaned
			if( !SecurityCache.Demand( nodeGuid, SecurityPermissionConstant.Read) )
			{
				// if we have any children we should expeand it and node node as unreadable
				if( HasReadableChildNode( new Guid( treeNode.Id ), dt ) )
				{
					treeNode.Text = ResMgr.GetString("DefaultNonReadableItemLabel");
				}
				else
				{
					// if we can't read the node and it has no children, get rid of the node and return
					m_Tree =  null;
					return;
				}
			}
			m_Tree =  GenerateTreeHelper( treeNode, dt) ;
		}


		protected virtual ITreeViewNode GenerateTreeHelper( ITreeViewNode ParentNode, DataTable dt)
		{
			// Only direct children, those at Depth 1 below the parent, are taken, sorted by name.
			// Recursion then walks deeper levels.
			DataRow[] rows = dt.Select( "Depth = 1 and BaseResourceTypeGuid = '" + ParentNode.Id + "'", "Name asc" );
			foreach( DataRow row in rows )
			{
				TreeViewNodeClass treeNode = new TreeViewNodeClass( );

				treeNode.Id = row["Guid"].ToString();
				
				string title = Item.GetName((Guid)row["Guid"]);
				if( string.IsNullOrEmpty( title ) )
				{
					title = row["Name"].ToString();
				}

				treeNode.Text = title;
				treeNode.ImageUrl = row["ImageUrl"].ToString();
				treeNode.Expanded = true;


				if( _selectedNode != System.Guid.Empty )
				{
					try
					{
						Guid currentNode = new Guid( treeNode.Id );
                    
						// this is the selected node
						if( currentNode == _selectedNode )
						{
							treeNode.Selected = true;
						}
					}
					catch
					{
					}
				}


				// only readable nodes should be expaned
				Guid nodeGuid = new Guid( treeNode.Id );
				if( !SecurityCache.Demand( nodeGuid, SecurityPermissionConstant.Read) )
				{
					// if we have any children we should expeand it and node node as unreadable
					if( HasReadableChildNode( new Guid( treeNode.Id ), dt ) )
					{
						treeNode.Text = ResMgr.GetString("DefaultNonReadableItemLabel");
					}
					else
					{
						// if we can't read the node and it has no children, don't add it to the tree
						treeNode = null;
					}
				}
				if( treeNode != null )
				{
					// The subtree is built before the node is attached, and an unreadable node
					// that is kept still gets its children.
					GenerateTreeHelper( treeNode , dt);
					ParentNode.ChildNodes.Add( treeNode );
				}
			}
			return ParentNode;
		}

		/// <SUMMARY>
		///		Recursively find a readable child node
		/// </SUMMARY>
		private bool HasReadableChildNode(Guid parent, DataTable dt)
		{
			bool b = false;
			// The search is depth-first and returns true at the first readable descendant, so it
			// does not walk the whole subtree when a readable child exists.
			DataRow[] rows = dt.Select( "Depth = 1 and BaseResourceTypeGuid = '" + parent.ToString() + "'" );
			foreach( DataRow row in rows )
			{
				Guid guid = new Guid( row["Guid"].ToString() );
				// if its readable, we might have found something
				if( SecurityCache.Demand( guid, SecurityPermissionConstant.Read ) )
				{
						// if its readable, we have found a good one, return
						return true;
				}

				// if we get here, we didn't find anything good at this level yet, collapse (record any good nodes) and keep going
				b = b || HasReadableChildNode(guid, dt);
			}
			return b;
		}
		#endregion
	}
}
