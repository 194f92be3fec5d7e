/*
 * Base comparer that orders items by an ordinal comparison of their ToString text and negates the
 * result for descending order, with ascending as the default. Resort is an empty hook that
 * subclasses override.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace  Brareza.LogViewer.Constructs
{
	public class SortDirectionComparer<T> : IComparer<T>
	{
		public bool                                ResortRequired;
		public ListSortDirection                   SortDirection;

		public SortDirectionComparer()
		{
			SortDirection = ListSortDirection.Ascending;
		}

		public SortDirectionComparer(ListSortDirection sortDir)
		{
			SortDirection = sortDir;
		}

		public virtual void Resort()
		{
		}

		public virtual int Compare(T lhs, T rhs)
		{
			var result  = string.Compare(lhs.ToString(), rhs.ToString(), StringComparison.Ordinal);

			if (SortDirection == ListSortDirection.Descending)
			{
				result *= -1;
			}

			return result;
		}

	}
}
