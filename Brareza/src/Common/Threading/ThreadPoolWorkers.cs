using System;
using System.Collections.Generic;
using System.Threading;

namespace Brareza.Common.Threading
{
    // The live workers of a pool; callers lock the collection itself.
    public class ThreadPoolWorkers<TState, TRequest> : List<TState>
        where TState : ThreadPoolWorkerState<TRequest>
        where TRequest : class
    {
        public TState Find(Thread thread)
        {
            foreach (TState worker in this)
                if (worker.Thread == thread)
                    return worker;
            return null;
        }

        public List<TState> BusyLongerThan(TimeSpan limit)
        {
            DateTime now = DateTime.UtcNow;
            List<TState> busy = new List<TState>();
            foreach (TState worker in this)
                if (worker.Request != null && now - worker.RequestStartUtc > limit)
                    busy.Add(worker);
            return busy;
        }
    }
}
