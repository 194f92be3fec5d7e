/*
 * Subclasses of the ComponentArt grid event-argument types, declared in this namespace. Each
 * constructor passes its arguments unchanged to the matching ComponentArt base constructor and
 * adds no fields, properties or behaviour, so every instance acts exactly like its base type. Code
 * that handles the base event types can also accept these, because each one is a derived class.
 */
using System.Web.UI;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// The new page index is forwarded as-is; any range checking is left to the base class.
	/// </summary>
	public class GridPageIndexChangedEventArgs : ComponentArt.Web.UI.GridPageIndexChangedEventArgs
	{
		public GridPageIndexChangedEventArgs( int iNewIndex ) : base( iNewIndex )
		{
		}
	}

	public class GridSortCommandEventArgs : ComponentArt.Web.UI.GridSortCommandEventArgs
	{
		public GridSortCommandEventArgs( string sExpression ) : base( sExpression )
		{
		}
	}

	public class GridFilterCommandEventArgs : ComponentArt.Web.UI.GridFilterCommandEventArgs
	{
		public GridFilterCommandEventArgs( string sExpression ) : base( sExpression )
		{
		}
	}

	public class GridScrollEventArgs : ComponentArt.Web.UI.GridScrollEventArgs
	{
		public GridScrollEventArgs( int iRecordOffset ) : base( iRecordOffset )
		{
		}
	}

	public class GridItemCheckChangedEventArgs : ComponentArt.Web.UI.GridItemCheckChangedEventArgs
	{
		/// <summary>
		/// The item, the column and the new checked state are all forwarded in the same order the
		/// base constructor takes them.
		/// </summary>
		public GridItemCheckChangedEventArgs( ComponentArt.Web.UI.GridItem oItem, ComponentArt.Web.UI.GridColumn oColumn, bool bChecked )
			: base( oItem, oColumn, bChecked )
		{
		}
	}

	/// <summary>
	/// The control that raised the command is forwarded together with the grid item it belongs to.
	/// </summary>
	public class GridItemCommandEventArgs : ComponentArt.Web.UI.GridItemCommandEventArgs
	{
		public GridItemCommandEventArgs( ComponentArt.Web.UI.GridItem oItem, Control ctrl ) : base( oItem, ctrl )
		{
		}
	}

	public class GridItemDataBoundEventArgs : ComponentArt.Web.UI.GridItemDataBoundEventArgs
	{
		public GridItemDataBoundEventArgs( ComponentArt.Web.UI.GridItem oItem, object oDataItem ) : base( oItem, oDataItem )
		{
		}
	}

	public class GridColumnReorderEventArgs : ComponentArt.Web.UI.GridColumnReorderEventArgs
	{
		/// <summary>
		/// The old and new column positions are passed straight through, with no checks on them.
		/// </summary>
		public GridColumnReorderEventArgs( int iOldIndex, int iNewIndex ) : base( iOldIndex, iNewIndex )
		{
		}
	}

	public class GridGroupCommandEventArgs : ComponentArt.Web.UI.GridGroupCommandEventArgs
	{
		public GridGroupCommandEventArgs( string sExpression ) : base( sExpression )
		{
		}
	}

	public class GridNeedChildDataSourceEventArgs : ComponentArt.Web.UI.GridNeedChildDataSourceEventArgs
	{
		public GridNeedChildDataSourceEventArgs( ComponentArt.Web.UI.GridItem oItem ) : base( oItem )
		{
		}
	}

	public class GridItemContentCreatedEventArgs : ComponentArt.Web.UI.GridItemContentCreatedEventArgs
	{
		public GridItemContentCreatedEventArgs( ComponentArt.Web.UI.GridItem oItem, ComponentArt.Web.UI.GridColumn oColumn, Control oContent )
			: base( oItem, oColumn, oContent )
		{
		}
	}
}
