using Brareza.Common.Singletons;

namespace Brareza.NS.PerfCounters
{
	/// <summary>
	/// Counting through a lazily created counter that may be absent (null when its guid was not given).
	/// </summary>
	public static class PerfMonCountersExtensions
	{
		public static void SafeIncrement(this Singleton<PerfMonCounters.DirectProxy> counter)
		{
			if (counter != null && counter.Value != null)
				counter.Value.Increment();
		}
	}
}
