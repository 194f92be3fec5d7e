/*
 * Inverts another comparer by negating its result, so Compare(x, y) returns the inner Compare(x,
 * y) with its sign flipped.
 */
using System.Collections.Generic;

namespace  Brareza.LogViewer.Constructs
{
	class ReverseComparer<T> : IComparer<T>
	{
		readonly IComparer<T> _co;

		public ReverseComparer(IComparer<T> co)
		{
			_co = co;
		}

		public int Compare(T x, T y)
		{
			return -_co.Compare(x, y);
		}
	}
}
