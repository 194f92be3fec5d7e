using System;
using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Tree
{
	// Finds the item tree that shows a given item.
	public static class ItemTreeBuilder
	{
		// The first tree whose root nodes hold the item or one of the folders above it; Guid.Empty
		// when no tree does.
		public static Guid GetTreeGuidForItem( Guid itemGuid )
		{
			GuidCollection ancestors = Item.GetAncestors( itemGuid, true );
			foreach ( IItem item in ItemHelper.GetItemsByClass( typeof( TreeBuilder ).GUID ) )
			{
				TreeBuilder builder = item as TreeBuilder;
				if ( builder == null )
					continue;
				foreach ( Guid root in builder.RetrieveRootNodes() )
				{
					if ( ancestors.Contains( root ) )
						return builder.TreeId;
				}
			}
			return Guid.Empty;
		}
	}
}
