using System;

namespace Brareza.Diagnostics.SourceGrid
{
	/// <summary>
	/// The old and new scroll offset of a scroll bar of the grid.
	/// </summary>
	public class ScrollPositionChangedEventArgs : EventArgs
	{
		private readonly int newValue;
		private readonly int oldValue;

		public ScrollPositionChangedEventArgs(int newValue, int oldValue)
		{
			this.newValue = newValue;
			this.oldValue = oldValue;
		}

		public int NewValue
		{
			get { return this.newValue; }
		}

		public int OldValue
		{
			get { return this.oldValue; }
		}
	}
}
