namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// A rectangle of cells from Start (top left) to End (bottom right), both included.
	/// </summary>
	public struct Range
	{
		public static readonly Range Empty = new Range(Position.Empty, Position.Empty);

		private readonly Position start;
		private readonly Position end;

		public Range(int startRow, int startColumn, int endRow, int endColumn)
			: this(new Position(startRow, startColumn), new Position(endRow, endColumn))
		{
		}

		public Range(Position start, Position end)
		{
			if (start.IsEmpty() || end.IsEmpty())
			{
				this.start = Position.Empty;
				this.end = Position.Empty;
			}
			else
			{
				this.start = Position.MergeMinor(start, end);
				this.end = Position.MergeMajor(start, end);
			}
		}

		public Position Start
		{
			get { return this.start; }
		}

		public Position End
		{
			get { return this.end; }
		}

		public int RowsCount
		{
			get { return this.IsEmpty() ? 0 : this.end.Row - this.start.Row + 1; }
		}

		public int ColumnsCount
		{
			get { return this.IsEmpty() ? 0 : this.end.Column - this.start.Column + 1; }
		}

		public bool IsEmpty()
		{
			return this.start.IsEmpty();
		}

		public bool Contains(Position position)
		{
			return !this.IsEmpty() && position.Row >= this.start.Row && position.Row <= this.end.Row
				&& position.Column >= this.start.Column && position.Column <= this.end.Column;
		}

		public static bool operator ==(Range a, Range b)
		{
			return a.start == b.start && a.end == b.end;
		}

		public static bool operator !=(Range a, Range b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Range && (Range)obj == this;
		}

		public override int GetHashCode()
		{
			return this.start.GetHashCode() ^ (this.end.GetHashCode() * 31);
		}
	}
}
