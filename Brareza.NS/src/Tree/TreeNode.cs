using System;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.NS.Tree
{
	// One node of a tree fragment: the entity it shows, its name and image, and the children the
	// fragment holds for it.
	public class TreeNode
	{
		private readonly List<TreeNode> _children = new List<TreeNode>();

		public TreeNode( TreeFragment owner, TreeNodeId id, string name, string image, bool isFolder )
		{
			Owner = owner;
			Id = id;
			Name = name;
			Image = image;
			IsFolder = isFolder;
		}

		public TreeFragment Owner { get; private set; }

		public TreeNodeId Id { get; private set; }

		public string Name { get; set; }

		public string Image { get; set; }

		public bool IsFolder { get; set; }

		// True when the fragment holds the children of this node.
		public bool Expanded { get; set; }

		// Extra data the builder attaches (such as item details).
		public object AdditionalDetails { get; set; }

		public IList<TreeNode> Children
		{
			get { return _children; }
		}

		// The children in display order: folders first, then by name, ignoring case.
		public IList<TreeNode> GetDefaultSortedChildren()
		{
			var sorted = new List<TreeNode>( _children );
			sorted.Sort( ( a, b ) => a.IsFolder != b.IsFolder ? ( a.IsFolder ? -1 : 1 ) : string.Compare( a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase ) );
			return sorted;
		}

		// Writes the node and its children as nested "node" elements (guid, name, img, isFolder,
		// expanded).
		internal void OldWriteXml( XmlWriter writer )
		{
			writer.WriteStartElement( "node" );
			writer.WriteAttributeString( "guid", Id.EntityId.ToString() );
			writer.WriteAttributeString( "name", Name ?? string.Empty );
			writer.WriteAttributeString( "img", Image ?? string.Empty );
			writer.WriteAttributeString( "isFolder", IsFolder ? "true" : "false" );
			writer.WriteAttributeString( "expanded", ( Expanded || _children.Count > 0 ) ? "true" : "false" );
			foreach( TreeNode child in _children )
				child.OldWriteXml( writer );
			writer.WriteEndElement();
		}

		internal void Walk( TreeWalkDelegate visit, TreeNode parent, int depth )
		{
			visit( this, parent, depth );
			foreach( TreeNode child in _children )
				child.Walk( visit, this, depth + 1 );
		}

		public override string ToString()
		{
			return Name + " " + Id;
		}
	}
}
