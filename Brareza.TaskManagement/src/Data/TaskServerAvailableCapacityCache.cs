/*
 * Caches two integers per task server GUID: the server's current load and its maximum computer
 * capacity. Each lives in its own NSSharedCache, created lazily on first use and filled from the
 * database on a miss. Both caches and their creation share one lock object, and every read, write,
 * invalidation and clear holds that lock. GetAvailableCapacity combines the two values into the
 * free capacity, never below zero. Cache sizes and expiry times come from core settings, with
 * built-in fallbacks when a setting can't be read; the load expires in seconds and the capacity in
 * hours.
 */
using System;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.GroupCommunications;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.ClientTask.SiteServer.Policies;
using System.Data;
using System.Data.SqlClient;
using Brareza.DotNetLib.Data;
using System.Collections.Generic;
using System.Linq;


namespace Brareza.TaskManagement.Data
{
    /// <summary>
    /// A wrapper class for the TaskServer load and max computer caches
    /// </summary>
    /// <remarks>
    /// For create, remove and update operations of the TaskServer Load cache counts, you should
    /// always use updateServerLoadCount stored procedure.
    /// </remarks>
    internal static class TaskServerAvailableCapacityCache
    {
        #region Declarations
        /// <summary>
        /// Guards the creation of both caches and every access to them, while database lookups run
        /// outside it.
        /// </summary>
        private static object _syncRoot = new object();
        private static readonly int DEFAULT_CACHE_SIZE = 1000;
        private static readonly int DEFAULT_LOAD_CACHE_CLEAR_TIME = 60; //seconds
        private static readonly int DEFAULT_MAX_CAPACITY_CACHE_CLEAR_TIME = 24;//hours

        /// <summary>
        /// Volatile so that the unlocked null check in the Ensure methods sees a fully assigned
        /// cache written by another thread.
        /// </summary>
        private static volatile SharedCache<Guid, int> _serverLoadCache = null;
        private static volatile SharedCache<Guid, int> _maxCapacityCache = null;
        #endregion

        #region Initialization Functions

        /// <summary>
        /// Double-checked creation: the unlocked check skips the lock once the cache exists, and
        /// the second check under the lock stops two threads that both saw null from building two
        /// caches.
        /// </summary>
        private static void EnsureServerLoadCacheExists()
        {
            if (null != _serverLoadCache)
            {
                return;
            }
            lock (_syncRoot)
            {
                if (null != _serverLoadCache)
                {
                    return;
                }
                int cacheSize;
                int cacheExpiry;
                
                // Any exception while reading the size setting falls back to 1000 entries, and the
                // expiry below falls back to 60 seconds in the same way.
                try
                {
                    cacheSize = Core.TaskServerCapacityCacheSize;
                }
                catch
                {
                    cacheSize = DEFAULT_CACHE_SIZE;
                }
                

                try
                {
                    cacheExpiry = Core.TaskServerLoadCacheExpiry;
                }
                catch
                {
                    cacheExpiry = DEFAULT_LOAD_CACHE_CLEAR_TIME;
                }

                var cache = new NSSharedCache<Guid, int>(cacheSize, "TaskServerLoadCache");
                cache.AbsoluteExpiryInterval = TimeSpan.FromSeconds(cacheExpiry);
                cache.FloodDetectionInterval = TimeSpan.FromMilliseconds(100);
                cache.Flooded += HandleCacheFlooded;
                // The field is set only after the cache is fully configured, so no caller sees a
                // cache missing its expiry or flood handler.
                _serverLoadCache = cache;
            }
        }

        private static void EnsureMaxCabapcityCacheExists()
        {
            if (null != _maxCapacityCache)
            {
                return;
            }
            lock (_syncRoot)
            {
                if (null != _maxCapacityCache)
                {
                    return;
                }
                int cacheSize;
                int cacheExpiry;

                try
                {
                    cacheSize = Core.TaskServerCapacityCacheSize;
                }
                catch
                {
                    cacheSize = DEFAULT_CACHE_SIZE;
                }


                try
                {
                    cacheExpiry = Core.TaskServerMaxCapacityCacheExpiry;
                }
                catch
                {
                    cacheExpiry = DEFAULT_MAX_CAPACITY_CACHE_CLEAR_TIME;
                }

                var cache = new NSSharedCache<Guid, int>(cacheSize, "TaskServerMaxCapacityCache");
                // Unlike the load cache, this expiry setting is read as hours, so a setting of 24
                // keeps a capacity value for a day.
                cache.AbsoluteExpiryInterval = TimeSpan.FromHours(cacheExpiry);
                cache.FloodDetectionInterval = TimeSpan.FromMilliseconds(100);
                cache.Flooded += HandleCacheFlooded;
                _maxCapacityCache = cache;
            }
        }

        /// <summary>
        /// Shared by both caches' Flooded events, it logs a warning with the size setting, read the
        /// same way as at creation.
        /// </summary>
        private static void HandleCacheFlooded(object sender, System.EventArgs e)
        {
            int cacheSize = 0;
            try
            {
                cacheSize = Core.TaskServerCapacityCacheSize;
            }
            catch
            {
                cacheSize = DEFAULT_CACHE_SIZE;
            }
            EventLog.ReportWarning(string.Format("TaskServerCapacityCacheSize core setting is too small to " +
                "satisfy the level of cachable item load requests received. Current Size: {0}", cacheSize));
        }

        /// <summary>
        /// The empty GUID is never cached: it returns false without creating the cache.
        /// </summary>
        public static bool ContainsServerLoad(Guid id)
        {
            if (Guid.Empty == id)
            {
                return false;
            }
            EnsureServerLoadCacheExists();
            bool result;
            lock (_syncRoot)
            {
                result = _serverLoadCache.ContainsKey(id);
            }
            return result;
        }

        public static bool ContainsMaxCapacity(Guid id)
        {
            if (Guid.Empty == id)
            {
                return false;
            }
            EnsureMaxCabapcityCacheExists();
            bool result;
            lock (_syncRoot)
            {
                result = _maxCapacityCache.ContainsKey(id);
            }
            return result;
        }
        #endregion

        #region Get Functions
        /// <summary>
        /// Returns 0 for the empty GUID. On a miss, FindServerLoad runs outside the lock and its
        /// result is stored, including 0, so two threads missing the same id may both query and the
        /// later store wins.
        /// </summary>
        public static int GetServerLoad(Guid id)
        {
            int result = 0;
            if (Guid.Empty != id)
            {
                EnsureServerLoadCacheExists();
                using (var profiler = CodeProfiler.StartProfiling("TaskServerLoadCache", "Get"))
                {
                    var cacheHit = false;
                    lock (_syncRoot)
                    {
                        cacheHit = _serverLoadCache.TryGetValue(id, out result);
                    }
                    if (null != profiler)
                    {
                        CodeProfiler.AttachFunctionParameter(profiler, "TaskServerGuid", id);
                        CodeProfiler.AttachFunctionParameter(profiler, "CacheHit", cacheHit);
                    }
                    if (!cacheHit)
                    {
                        result = FindServerLoad(id);
                        lock (_syncRoot)
                        {
                            _serverLoadCache[id] = result;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same pattern as GetServerLoad. A 0 from FindMaxComputers, such as when no
        /// enabled policy exists, is cached and served until the capacity entry expires or is
        /// invalidated.
        /// </summary>
        public static int GetServerMaxCapacity(Guid id)
        {
            int result = 0;
            if (Guid.Empty != id)
            {
                EnsureMaxCabapcityCacheExists();
                using (var profiler = CodeProfiler.StartProfiling("TaskServerMaxCapacityCache", "Get"))
                {
                    var cacheHit = false;
                    lock (_syncRoot)
                    {
                        cacheHit = _maxCapacityCache.TryGetValue(id, out result);
                    }
                    if (null != profiler)
                    {
                        CodeProfiler.AttachFunctionParameter(profiler, "TaskServerGuid", id);
                        CodeProfiler.AttachFunctionParameter(profiler, "CacheHit", cacheHit);
                    }
                    if (!cacheHit)
                    {
                        result = FindMaxComputers(id);
                        lock (_syncRoot)
                        {
                            _maxCapacityCache[id] = result;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Example: capacity 50 and load 20 give 30, while capacity 10 and load 15 give 0 rather
        /// than -5. The empty GUID gives 0 from both lookups.
        /// </summary>
        public static int GetAvailableCapacity(Guid id)
        {
            var serverLoad = GetServerLoad(id);
            var serverMaxCap = GetServerMaxCapacity(id);
            if (serverMaxCap - serverLoad <= 0)
            {
                return 0;
            }
            return serverMaxCap - serverLoad;
        }

        /// <summary>
        /// A null or DBNull result from the stored procedure counts as load 0, and any other value
        /// must be a boxed int for the cast.
        /// </summary>
        private static int FindServerLoad(Guid id)
        {
            int result = 0;
            using (var context = DatabaseContext.GetContext())
            using (SqlCommand command = (SqlCommand) context.CreateCommand())
            {
                object tmp = DbHelper.ExecuteStoredProcScalar(
                                                command, "tmGetTaskServerAgentLoad", "@guid", SqlDbType.UniqueIdentifier,
                                                 id);
                if (null != tmp && System.DBNull.Value != tmp)
                {
                    result = (int)tmp;
                }
            }
            return result;
        }

        private static int FindMaxComputers(Guid id)
        {
            int result = 0;
            List<Guid> configurationGuids = new List<Guid>();
            using (var context = DatabaseContext.GetContext())
            using (SqlCommand command = (SqlCommand)context.CreateCommand())
            using (SqlDataReader reader = DbHelper.ExecuteStoredProcReader(
                                                        command, "tmGetTaskServerConfiguration", "@guid", SqlDbType.UniqueIdentifier, id))
            {
                while (reader.Read())
                {
                    // The first column of each row is converted to a GUID through its string form.
                    configurationGuids.Add(new Guid(reader.GetValue(0).ToString()));
                }
            }
            // The capacity is the largest MaxComputers among enabled, loadable policies; for
            // example, enabled policies with 20 and 50 plus a disabled one with 100 give 50. Max
            // throws on an empty sequence, and that exception or any load error is swallowed,
            // leaving 0.
            try
            {
                result = configurationGuids
                            .Select(guid => Item.GetItem<TaskServiceConfigurationPolicy>(guid,
                        ItemLoadFlags.Default))
                            .Where(policy => policy != null && policy.Enabled)
                            .Max(policy => policy.Config.MaxComputers);
            }
            catch
            {

            }
            return result;
        }

        #endregion

        #region Invalidate Functions

        /// <summary>
        /// Drops one server's load so that the next GetServerLoad queries the database again, and
        /// the empty GUID is ignored.
        /// </summary>
        public static void InvalidateServerLoad(Guid id)
        {
            if (Guid.Empty == id)
            {
                return;
            }
            EnsureServerLoadCacheExists();
            lock (_syncRoot)
            {
                _serverLoadCache.Invalidate(id);
            }
        }

        /// <summary>
        /// Clears every cached load, creating the cache first if needed.
        /// </summary>
        public static void InvalidateServerLoad()
        {
            EnsureServerLoadCacheExists();
            lock (_syncRoot)
            {
                _serverLoadCache.Clear();
            }
        }

        /// <summary>
        /// Per-server counterpart for capacity, and the empty GUID is ignored.
        /// </summary>
        public static void InvalidateMaxCapacity(Guid id)
        {
            if (Guid.Empty == id)
            {
                return;
            }
            EnsureMaxCabapcityCacheExists();
            lock (_syncRoot)
            {
                _maxCapacityCache.Invalidate(id);
            }
        }

        /// <summary>
        /// Clears every cached capacity so that each server's policies are read again on the next
        /// request.
        /// </summary>
        public static void InvalidateMaxCapacity()
        {
            EnsureMaxCabapcityCacheExists();
            lock (_syncRoot)
            {
                _maxCapacityCache.Clear();
            }
        }
        #endregion
    }
}
