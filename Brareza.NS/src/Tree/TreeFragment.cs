using System;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.NS.Tree
{
	// The part of a tree a builder retrieved: its root nodes and every node by id.
	public class TreeFragment
	{
		private readonly List<TreeNode> _rootNodes = new List<TreeNode>();
		private readonly Dictionary<TreeNodeId, TreeNode> _nodeLookup = new Dictionary<TreeNodeId, TreeNode>();
		private readonly Dictionary<Guid, TreeBuilder> _builderLookup = new Dictionary<Guid, TreeBuilder>();

		public IList<TreeNode> RootNodes
		{
			get { return _rootNodes; }
		}

		public IDictionary<TreeNodeId, TreeNode> NodeLookup
		{
			get { return _nodeLookup; }
		}

		// The builder of each tree the fragment's nodes come from, by tree id.
		public IDictionary<Guid, TreeBuilder> BuilderLookup
		{
			get { return _builderLookup; }
		}

		public bool HaveNodes
		{
			get { return _rootNodes.Count > 0; }
		}

		// Adds a node under parent, or as a root node when it is null.
		public TreeNode AddNode( TreeNode parent, TreeNodeId id, string name, string image, bool isFolder )
		{
			var node = new TreeNode( this, id, name, image, isFolder );
			_nodeLookup[id] = node;
			if( parent == null )
				_rootNodes.Add( node );
			else
			{
				parent.Children.Add( node );
				parent.Expanded = true;
			}
			return node;
		}

		// Visits every node, parents before their children.
		public void Walk( TreeWalkDelegate visit )
		{
			foreach( TreeNode root in _rootNodes )
				root.Walk( visit, null, 0 );
		}

		// Writes the root nodes, each as a "node" element holding its children.
		public void OldWriteXml( XmlWriter writer )
		{
			foreach( TreeNode root in _rootNodes )
				root.OldWriteXml( writer );
		}
	}
}
