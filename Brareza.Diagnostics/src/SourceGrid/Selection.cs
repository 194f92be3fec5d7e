namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// The selected rows of a grid: from the focused row to the row the selection was extended to,
	/// across all columns.
	/// </summary>
	public class Selection
	{
		private readonly GridVirtual grid;
		private Range range = Range.Empty;
		private Position focusPosition = Position.Empty;

		public Selection(GridVirtual grid)
		{
			this.grid = grid;
		}

		public Position FocusPosition
		{
			get { return this.focusPosition; }
		}

		public Range GetRange()
		{
			return this.range;
		}

		public bool Contains(Position position)
		{
			return this.range.Contains(position);
		}

		/// <summary>Selects the row of the position alone, focuses it and scrolls it into view.</summary>
		public void Focus(Position position)
		{
			this.focusPosition = position;
			this.Select(position.Row, position.Row);
			this.grid.ShowCell(position);
		}

		/// <summary>Selects the rows from the focused row to the row of the position.</summary>
		public void ExtendTo(Position position)
		{
			if (this.focusPosition.IsEmpty())
			{
				this.Focus(position);
				return;
			}
			this.Select(this.focusPosition.Row, position.Row);
			this.grid.ShowCell(position);
		}

		private void Select(int fromRow, int toRow)
		{
			Range old = this.range;
			this.range = this.grid.ColumnsCount > 0 ? new Range(fromRow, 0, toRow, this.grid.ColumnsCount - 1) : Range.Empty;
			this.grid.InvalidateRange(old);
			this.grid.InvalidateRange(this.range);
		}
	}
}
