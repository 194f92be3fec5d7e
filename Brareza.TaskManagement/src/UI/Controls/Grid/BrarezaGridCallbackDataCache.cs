using System;

using Brareza.Common.Caching;
using Brareza.Diagnostics.Logging;
using Brareza.NS.Caching;
using Brareza.TaskManagement.ServerTasks;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
    /// <summary>
    /// Holds a cached value with its name and an absolute expiry time in UTC.
    /// </summary>
    internal class BrarezaGridCallbackDataCacheEntry
    {
        internal string Name
        {
            get;
            set;
        }

        internal DateTime Expires
        {
            get;
            set;
        }

        internal Object Value
        {
            get;
            set;
        }

        internal bool IsExpired
        {
            get
            {
                // Expires must be UTC. A local time would shift expiry by the UTC offset.
                return (DateTime.UtcNow > Expires);
            }
        }

        internal BrarezaGridCallbackDataCacheEntry(string name, DateTime expires, object value)
        {
            Name = name;
            Value = value;
            Expires = expires;
        }
    }

    internal static class BrarezaGridCallbackDataCache
    {
        private const string LogCategory = "BrarezaGridCallbackDataCache";
        private const string CacheName = "TaskGridCallbackCache";
        /// <summary>
        /// Passed to the NSCache base as its size limit, together with DefaultSlidingExpiration.
        /// </summary>
        private const int DefaultMaxSize = 4;
        private static readonly TimeSpan DefaultSlidingExpiration = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Lazily initialized GridCallbackCache instance.
        /// </summary>
        static GridCallbackCache _cache = null;

        /// <summary>
        /// Returns the <see cref="GridCallbackCache"/> instance.  If the instance has
        /// not yet been accessed, it is lazily initialized.
        /// </summary>
        private static GridCallbackCache Cache
        {
            get
            {
                // If _cache is already initialized, just return it.
                if (_cache != null)
                {
                    // Once the cache exists, this path returns it without taking the lock.
                    return _cache;
                }

                // Otherwise, acquire a mutex to ensure thread safety,
                // double check to make sure another thread hasn't
                // initialized _cache yet, and initialize it.
                lock (typeof(BrarezaGridCallbackDataCache))
                {
                    // Another thread may have created the cache while this one waited for the
                    // lock.
                    if (_cache != null)
                    {
                        return _cache;
                    }

                    GridCallbackCache newCache = new GridCallbackCache();

                    // Within the lock, do a full memory barrier to force a full fence to ensure that _cache
                    // has been fully initialized before assigning it.  Any thread that picks up this
                    // reference will also have a fully initialized version of the object.
                    System.Threading.Thread.MemoryBarrier();

                    _cache = newCache;
                    return _cache;
                }
            }
        }

        /// <summary>
        /// Saves the passed value.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        internal static void Save(String name, object value)
        {
            // Expires is fixed at save time: an entry saved at t reports IsExpired after t + 10
            // minutes. Saving under an existing name replaces that entry.
            BrarezaGridCallbackDataCacheEntry cacheEntry = new BrarezaGridCallbackDataCacheEntry(name, (DateTime.UtcNow.Add(DefaultSlidingExpiration)), value);
            Cache[name] = cacheEntry;
        }

        internal static object Retrieve(string name)
        {
            // Returns null both for a missing name and for a stored null value. An entry is
            // returned whenever the cache still holds it, even if IsExpired is true.
            BrarezaGridCallbackDataCacheEntry cacheEntry = RetrieveEntry(name);

            if (cacheEntry == null)
            {
                return null;
            }
            return cacheEntry.Value;
        }
        internal static BrarezaGridCallbackDataCacheEntry RetrieveEntry(string name)
        {
            BrarezaGridCallbackDataCacheEntry cacheEntry;
            // A missing key yields null rather than an exception.
            if (Cache.TryGetValue(name, out cacheEntry) == true)
            {
                return cacheEntry;
            }
            return null;
        }

        /// <summary>
        /// Empties out the cache.
        /// </summary>
        internal static void Clear()
        {
            // Skips the log line when nothing is cached.
            if (Cache.Count > 0)
            {
                EventLog.ReportInfo("Clearing grid callback cache: " + Cache.Count + " items.", LogCategory);
                Cache.Clear();
            }
        }

        /// <summary>
        /// Caches grid callback data.
        /// </summary>
        private class GridCallbackCache : NSCache<string, BrarezaGridCallbackDataCacheEntry>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="GridCallbackCache"/> class.
            /// </summary>
            public GridCallbackCache()
                : base(CacheName, DefaultMaxSize, DefaultSlidingExpiration, TimeSpan.Zero)
            {
            }

            protected override void OnAdd(string key, BrarezaGridCallbackDataCacheEntry value)
            {
                base.OnAdd(key, value);

                // Adds are only logged at the Ultra verbosity level.
                if (ServerTaskVerboseLevel.Ultra)
                {
                    EventLog.ReportProfile("Added grid callback cache entry: " + value.Name, LogCategory);
                }
            }


            /// <summary>
            /// Called when a key-value pair is about to be removed (e.g. expiring) from the cache.
            /// </summary>
            /// <param name="key">Key of the item being removed.</param>
            /// <param name="value">Cached value of the item being removed.</param>
            protected override void OnExpire(string key, BrarezaGridCallbackDataCacheEntry value)
            {
                if (ServerTaskVerboseLevel.Ultra)
                {
                    EventLog.ReportProfile("Expired grid callback cache entry: " + value.Name, LogCategory);
                }
            }
        }
    }
}
