/*
 * Builds the grid control's column list from a GridData source. A source can supply its own
 * columns; otherwise the code creates one left-aligned column per DataTable column, asking the
 * GridData by column name for the heading, visibility and searchability.
 */
using System.Collections.Generic;
using System.Data;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.WebControls;

namespace Brareza.NS.UI.SiteServer 
{
	/// <summary>
	/// Utility class for easy creation of gridcolumns from GridData.
	/// </summary>
	public static class GridDataFormatter 
	{
		public static IList<GridControlColumn> GetGridColumns( GridData gridData )
		{
			// A source that formats itself short-circuits the default: its own list is returned as
			// is, and GetGridData is never called.
			IGridDataFormattable gridDataFormattable = gridData as IGridDataFormattable;
			if( gridDataFormattable != null ) 
				return gridDataFormattable.GetGridColumns();

			DataTable dataTable = gridData.GetGridData();
			List<GridControlColumn> columns = new List<GridControlColumn>();
			foreach ( DataColumn column in dataTable.Columns ) 
			{
				GridControlColumn newColumn = new GridControlColumn();
				newColumn.DataField = column.ColumnName;
				newColumn.Align = TextAlignment.Left;
				newColumn.HeadingText = gridData.GetLocalizedColumnName( column.ColumnName );
				newColumn.Visible = gridData.GetColumnVisible( column.ColumnName );
				newColumn.DataType = column.DataType;
				newColumn.EnableSearching = gridData.GetColumnSearchable( column.ColumnName ); 
				// Bool columns become checkbox columns only when the source asks for it; otherwise
				// they keep the default column type.
				if( gridData.ShowBoolsAsCheckboxes && column.DataType == typeof(bool) )
					newColumn.ColumnType = GridControlColumnType.CheckBox;

				columns.Add(newColumn);
			}
			return columns;
		}
	}
}
