using System;
using System.Windows.Forms;
using Brareza.Diagnostics.SourceGrid.Cells;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// One column of a grid.
	/// </summary>
	public class ColumnInfo
	{
		private const int Padding = 6;

		private readonly GridVirtual grid;
		private readonly int index;
		private int width = 80;

		internal ColumnInfo(GridVirtual grid, int index)
		{
			this.grid = grid;
			this.index = index;
		}

		public int Index
		{
			get { return this.index; }
		}

		public int Width
		{
			get { return this.width; }
			set
			{
				if (value >= 0 && value != this.width)
				{
					this.width = value;
					this.grid.ColumnsChanged();
				}
			}
		}

		/// <summary>
		/// The width the text of this column's cells needs in rows fromRow to toRow, with the cell
		/// padding when includePadding is set.
		/// </summary>
		public int Measure(bool includePadding, int fromRow, int toRow)
		{
			int result = 0;
			for (int row = Math.Max(0, fromRow); row <= toRow && row < this.grid.RowsCount; row++)
			{
				ICellVirtual cell = this.grid.GetCell(row, this.index);
				if (cell == null)
					continue;

				object value = cell.GetValue(new Position(row, this.index));
				if (value == null)
					continue;

				result = Math.Max(result, TextRenderer.MeasureText(value.ToString(), this.grid.Font).Width);
			}
			return includePadding && result > 0 ? result + Padding : result;
		}
	}
}
