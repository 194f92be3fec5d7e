using System;
using System.Collections.Generic;
using System.Threading;

namespace Brareza.Common.Threading
{
    // Per-worker data: its thread, its own named values, the request it runs now and since when.
    public class ThreadPoolWorkerState<TRequest> where TRequest : class
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Thread Thread { get; internal set; }

        public object State;

        public TRequest Request;

        public DateTime RequestStartUtc;

        public long ProcessedCount;

        public object this[string key]
        {
            get
            {
                object value;
                return _values.TryGetValue(key, out value) ? value : null;
            }
            set { _values[key] = value; }
        }

        public bool Remove(string key)
        {
            return _values.Remove(key);
        }
    }
}
