/*
 * Dictionary whose indexer returns null for a missing key instead of throwing, and removes the key
 * when null is assigned. The two-key indexer tries k1 and falls back to k2. Because the indexer
 * and Remove hide rather than override the base members, code holding a plain Dictionary reference
 * gets the base behavior.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace  Brareza.LogViewer.Constructs
{
	public class NullableDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TValue : class
	{

		public NullableDictionary(IEqualityComparer<TKey> icomp)
			:
				base(icomp)
		{

		}
		public NullableDictionary(int capacity, IEqualityComparer<TKey> icomp)
			:
				base(capacity, icomp)
		{

		}
		public NullableDictionary(int capacity) : base(capacity) { }
		public NullableDictionary() : this(10) { }


		public virtual new TValue this[TKey k]
		{
			get
			{
				TValue v;

				if (TryGetValue(k, out v))
				{
					return v;
				}

				return null;
			}
			set
			{
				if (value == null)
				{
					Remove(k);
				}
				else
				{
					base[k] = value;
				}
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		public virtual TValue this[TKey k1, TKey k2]
		{
			get
			{
				var v = this[k1];

				return v ?? this[k2];
			}
		}


		public virtual new bool Remove(TKey k)
		{
			return base.Remove(k);
		}
	}
}
