/*
 * Counts handled requests in performance counters: a total, a failed and a succeeded counter, each
 * resolved lazily from a Guid. The handler base passes an instance to HandleCompletion, which
 * calls Report once per request. Report bumps the failed or succeeded counter depending on whether
 * the data holds an exception, then bumps the total.
 */
using System;
using Brareza.Common.Singletons;
using Brareza.NS.Caching;
using Brareza.NS.PerfCounters;

namespace Brareza.NS.WebHandlers
{
	internal class BrarezaHttpHandlerPerfcounts<T>
		where T : BrarezaHttpHandlerDataBase
	{
		protected readonly Singleton<PerfMonCounters.DirectProxy> Total;
		protected readonly Singleton<PerfMonCounters.DirectProxy> Failed;
		protected readonly Singleton<PerfMonCounters.DirectProxy> Succeeded;

		public BrarezaHttpHandlerPerfcounts(Guid total, Guid failed, Guid succeeded)
		{
			// An empty Guid leaves that counter null, so no counter is resolved for it.
			Total   = total   != Guid.Empty ? new Singleton<PerfMonCounters.DirectProxy>(true, () => PerfMonCounters.DirectProxy.Get(total)) : null;
			Failed  = failed  != Guid.Empty ? new Singleton<PerfMonCounters.DirectProxy>(true, () => PerfMonCounters.DirectProxy.Get(failed)) : null;
			Succeeded = succeeded != Guid.Empty ? new Singleton<PerfMonCounters.DirectProxy>(true, () => PerfMonCounters.DirectProxy.Get(succeeded)) : null;
		}

		public virtual void Report(T data)
		{
			// Checked again here so direct callers also respect the global switch.
			if (PerfMonCounters.Enabled)
			{
				(data.Exception != null ? Failed : Succeeded).SafeIncrement();
				Total.SafeIncrement();
			}
		}
	}
}
