using System;
using System.Collections.Concurrent;
using System.Threading;
using Brareza.NS.Configuration;

namespace Brareza.NS.PerfCounters
{
	/// <summary>
	/// The server's performance counters, each known by a guid and holding a 64-bit value in this process.
	/// Counting is on unless the core setting PerfMonCountersEnabled is false.
	/// </summary>
	public static class PerfMonCounters
	{
		public static readonly Guid CodebaseCacheHitsGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F5001");
		public static readonly Guid CodebaseCacheMissesGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F5002");
		public static readonly Guid CodebaseCacheInvalidGetsGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F5003");
		public static readonly Guid CodebaseCacheExpiredGetsGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F5004");
		public static readonly Guid CodebaseCacheGetsGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F5005");
		public static readonly Guid CodebaseCacheTotalEntriesGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F5006");
		public static readonly Guid CodebaseCacheRemovedExpiredGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F5007");
		public static readonly Guid CodebaseCacheRemovedInvalidGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F5008");
		public static readonly Guid CodebaseCacheRemovedRemovedGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F5009");
		public static readonly Guid CodebaseCacheRemovedScavengedGuid = new Guid("6B1D2C30-4F5A-4E61-9A70-1C2D3E4F500A");

		private static readonly ConcurrentDictionary<Guid, DirectProxy> Counters = new ConcurrentDictionary<Guid, DirectProxy>();

		public static bool Enabled
		{
			get { return Core.Settings.GetBool("PerfMonCountersEnabled", true); }
		}

		public static long GetValue(Guid counter)
		{
			return DirectProxy.Get(counter).Value;
		}

		public static void SetRawValue(Guid counter, long value)
		{
			if (Enabled)
				DirectProxy.Get(counter).SetRawValue(value);
		}

		public static void IncrementBy(Guid counter, long value)
		{
			if (Enabled)
				DirectProxy.Get(counter).IncrementBy(value);
		}

		/// <summary>
		/// A handle on one counter, kept for the process.
		/// </summary>
		public sealed class DirectProxy
		{
			private long _value;

			private DirectProxy()
			{
			}

			public static DirectProxy Get(Guid counter)
			{
				return Counters.GetOrAdd(counter, g => new DirectProxy());
			}

			public long Value
			{
				get { return Interlocked.Read(ref _value); }
			}

			public void Increment()
			{
				IncrementBy(1);
			}

			public void IncrementBy(long value)
			{
				Interlocked.Add(ref _value, value);
			}

			public void SetRawValue(long value)
			{
				Interlocked.Exchange(ref _value, value);
			}
		}

		/// <summary>
		/// A counter fed with samples (a queue length, a thread count); it shows the latest one.
		/// </summary>
		public sealed class SlowVector
		{
			private readonly DirectProxy _counter;

			public SlowVector(Guid counter)
			{
				_counter = DirectProxy.Get(counter);
			}

			public void Next(long sample)
			{
				if (Enabled)
					_counter.SetRawValue(sample);
			}
		}
	}
}
