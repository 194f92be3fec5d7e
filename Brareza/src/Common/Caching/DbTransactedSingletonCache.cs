using System;
using System.Threading;
using System.Transactions;

namespace Brareza.Common.Caching
{
    // One value loaded on first use through the Load handlers and kept until Invalidate. The load
    // runs outside the caller's ambient transaction, so what the cache keeps never rests on work that
    // may roll back. A caller waits at most the given timeout for another thread's load.
    public class DbTransactedSingletonCache<T> where T : class
    {
        private readonly object _loadLock = new object();
        private readonly TimeSpan _timeout;
        private volatile T _value;
        private int _version;
        private long _hits;
        private long _loads;
        private long _invalidations;

        public DbTransactedSingletonCache(TimeSpan timeout)
        {
            _timeout = timeout;
        }

        public event EventHandler<LoadEventArgs<T>> Load;

        public T Get()
        {
            T value = _value;
            if (value != null)
            {
                Interlocked.Increment(ref _hits);
                return value;
            }
            if (!Monitor.TryEnter(_loadLock, _timeout))
                throw new TimeoutException("Timed out after " + _timeout + " waiting for the cache of " + typeof(T).Name + " to load");
            try
            {
                if (_value != null)
                {
                    Interlocked.Increment(ref _hits);
                    return _value;
                }
                int version = Volatile.Read(ref _version);
                value = LoadValue();
                // An Invalidate during the load leaves the loaded data to this caller only.
                if (version == Volatile.Read(ref _version))
                    _value = value;
                return value;
            }
            finally
            {
                Monitor.Exit(_loadLock);
            }
        }

        public void Invalidate()
        {
            Interlocked.Increment(ref _version);
            Interlocked.Increment(ref _invalidations);
            _value = null;
        }

        public string FormatCacheStats(string name)
        {
            return string.Format("{0}: loaded={1}, hits={2}, loads={3}, invalidations={4}",
                name, _value != null, Interlocked.Read(ref _hits), Interlocked.Read(ref _loads), Interlocked.Read(ref _invalidations));
        }

        private T LoadValue()
        {
            EventHandler<LoadEventArgs<T>> load = Load;
            if (load == null)
                throw new InvalidOperationException("No Load handler for the cache of " + typeof(T).Name);
            LoadEventArgs<T> args = new LoadEventArgs<T>();
            using (new TransactionScope(TransactionScopeOption.Suppress))
                load(this, args);
            Interlocked.Increment(ref _loads);
            return args.LoadedData;
        }
    }
}
