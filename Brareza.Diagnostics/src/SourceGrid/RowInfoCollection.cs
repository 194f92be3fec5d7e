namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// The rows of a grid: a count of rows of one height.
	/// </summary>
	public class RowInfoCollection
	{
		private readonly GridVirtual grid;
		private int count;
		private int rowHeight = 20;

		public RowInfoCollection(GridVirtual grid)
		{
			this.grid = grid;
		}

		public event IndexRangeEventHandler RowsRemoved;

		public int Count
		{
			get { return this.count; }
			set
			{
				if (value < 0 || value == this.count)
					return;

				int old = this.count;
				this.count = value;
				this.grid.RowsChanged();

				if (value < old && this.RowsRemoved != null)
					this.RowsRemoved(this, new IndexRangeEventArgs(value, old - value));
			}
		}

		public int RowHeight
		{
			get { return this.rowHeight; }
			set
			{
				if (value > 0 && value != this.rowHeight)
				{
					this.rowHeight = value;
					this.grid.RowsChanged();
				}
			}
		}

		public int GetTop(int row)
		{
			return row * this.rowHeight;
		}

		/// <summary>The row at the given height from the top of the first row, or -1 outside the rows.</summary>
		public int RowAtPoint(int y)
		{
			if (y < 0 || y >= this.count * this.rowHeight)
				return -1;
			return y / this.rowHeight;
		}
	}
}
