using System;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// A cell position of the grid: row and column index.
	/// </summary>
	public struct Position
	{
		public static readonly Position Empty = new Position(int.MinValue, int.MinValue);

		private readonly int row;
		private readonly int column;

		public Position(int row, int column)
		{
			this.row = row;
			this.column = column;
		}

		public int Row
		{
			get { return this.row; }
		}

		public int Column
		{
			get { return this.column; }
		}

		public bool IsEmpty()
		{
			return this.row == int.MinValue || this.column == int.MinValue;
		}

		/// <summary>The smaller row and the smaller column of the two positions.</summary>
		public static Position MergeMinor(Position a, Position b)
		{
			return new Position(Math.Min(a.row, b.row), Math.Min(a.column, b.column));
		}

		/// <summary>The larger row and the larger column of the two positions.</summary>
		public static Position MergeMajor(Position a, Position b)
		{
			return new Position(Math.Max(a.row, b.row), Math.Max(a.column, b.column));
		}

		public static bool operator ==(Position a, Position b)
		{
			return a.row == b.row && a.column == b.column;
		}

		public static bool operator !=(Position a, Position b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is Position && (Position)obj == this;
		}

		public override int GetHashCode()
		{
			return (this.row * 397) ^ this.column;
		}

		public override string ToString()
		{
			return this.row + ";" + this.column;
		}
	}
}
