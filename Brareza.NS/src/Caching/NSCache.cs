using System;
using Brareza.Common.Caching;

namespace Brareza.NS.Caching
{
	// A named Cache: general is its size, timeout its sliding expiry and sync its absolute expiry
	// (a zero or negative span never expires).
	public class NSCache<TKey, TValue> : Cache<TKey, TValue>
	{
		public NSCache(string name)
			: this(name, DefaultMaxCacheSize)
		{
		}

		public NSCache(string name, int general)
			: this(name, general, TimeSpan.Zero, TimeSpan.Zero)
		{
		}

		public NSCache(string name, int general, TimeSpan timeout, TimeSpan sync)
			: base(general)
		{
			Name = name;
			SlidingWindowInterval = timeout;
			AbsoluteExpiryInterval = sync;
		}
	}
}
