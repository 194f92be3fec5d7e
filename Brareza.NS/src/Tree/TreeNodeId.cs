using System;

namespace Brareza.NS.Tree
{
	/// <summary>
	/// Identifies a node of a tree: the entity it shows and the tree it belongs to.
	/// </summary>
	[Serializable]
	public struct TreeNodeId : IEquatable<TreeNodeId>
	{
		private readonly Guid _entityId;
		private readonly Guid _treeId;

		public TreeNodeId( Guid entityId, Guid treeId )
		{
			_entityId = entityId;
			_treeId = treeId;
		}

		public Guid EntityId { get { return _entityId; } }

		public Guid TreeId { get { return _treeId; } }

		public bool Equals( TreeNodeId other )
		{
			return _entityId == other._entityId && _treeId == other._treeId;
		}

		public override bool Equals( object obj )
		{
			return obj is TreeNodeId && Equals( (TreeNodeId)obj );
		}

		public override int GetHashCode()
		{
			return _entityId.GetHashCode() ^ ( _treeId.GetHashCode() * 31 );
		}

		public static bool operator ==( TreeNodeId a, TreeNodeId b )
		{
			return a.Equals( b );
		}

		public static bool operator !=( TreeNodeId a, TreeNodeId b )
		{
			return !a.Equals( b );
		}

		public override string ToString()
		{
			return _entityId.ToString( "B" ) + "@" + _treeId.ToString( "B" );
		}
	}
}
