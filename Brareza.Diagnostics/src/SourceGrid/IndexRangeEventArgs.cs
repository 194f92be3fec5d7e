using System;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// A run of Count rows or columns starting at StartIndex.
	/// </summary>
	public class IndexRangeEventArgs : EventArgs
	{
		private readonly int startIndex;
		private readonly int count;

		public IndexRangeEventArgs(int startIndex, int count)
		{
			this.startIndex = startIndex;
			this.count = count;
		}

		public int StartIndex
		{
			get { return this.startIndex; }
		}

		public int Count
		{
			get { return this.count; }
		}
	}
}
