using System.Collections.Generic;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// The columns of a grid, each with its own width.
	/// </summary>
	public class ColumnInfoCollection
	{
		private readonly GridVirtual grid;
		private readonly List<ColumnInfo> columns = new List<ColumnInfo>();

		public ColumnInfoCollection(GridVirtual grid)
		{
			this.grid = grid;
		}

		public ColumnInfo this[int index]
		{
			get { return this.columns[index]; }
		}

		public int Count
		{
			get { return this.columns.Count; }
			set
			{
				if (value < 0 || value == this.columns.Count)
					return;

				while (this.columns.Count > value)
					this.columns.RemoveAt(this.columns.Count - 1);
				while (this.columns.Count < value)
					this.columns.Add(new ColumnInfo(this.grid, this.columns.Count));
				this.grid.ColumnsChanged();
			}
		}

		/// <summary>The left edge of a column, counted from the left edge of the first.</summary>
		public int GetLeft(int column)
		{
			int left = 0;
			for (int i = 0; i < column && i < this.columns.Count; i++)
				left += this.columns[i].Width;
			return left;
		}

		public int TotalWidth
		{
			get { return this.GetLeft(this.columns.Count); }
		}

		/// <summary>The column at the given distance from the left edge of the first, or -1 outside the columns.</summary>
		public int ColumnAtPoint(int x)
		{
			if (x < 0)
				return -1;

			int left = 0;
			for (int i = 0; i < this.columns.Count; i++)
			{
				left += this.columns[i].Width;
				if (x < left)
					return i;
			}
			return -1;
		}
	}
}
