using System.Collections.Generic;

namespace Brareza.Database.DataAccessLayer.Batching
{
	/// <summary>
	/// Provides support for combining List&lt;T&gt; types.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class ListBatchCombiner<T> : BatchCombiner
	{
		/// <summary>
		/// GetInitialValue
		/// </summary>
		/// <returns></returns>
		public override object  GetInitialValue()
		{
			return new List<T>();
		}

		/// <summary>
		/// Combine
		/// </summary>
		/// <param name="o1"></param>
		/// <param name="o2"></param>
		/// <returns></returns>
		public override object  Combine(object o1, object o2)
		{
			// A value that is not a List<T> counts as absent, and the other operand is returned
			// unchanged.
			List<T> l1 = o1 as List<T>;
			List<T> l2 = o2 as List<T>;

			if (l1 == null)
			{
				return l2;
			}

			if (l2 == null)
			{
				return l1;
			}

			// The first list is modified in place and returned, so its earlier contents are kept
			// and batch order is preserved.
			l1.AddRange(l2);
			return l1;
		}

	}
}
