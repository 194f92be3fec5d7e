using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.TaskManagement.Common.Data;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
    /// <summary>
    /// Provides collection of task instance objects to be shared among threads.
    /// </summary>
    // The purpose of the class is to provide thread-safe access to a collection of task instance objects.
    // NOTE: This class provides thread-safe access to its public methods, however, it does not synchronize
    // access to instance objects which are returned by the GetTaskInstance method. For shared task instances
    // it is the caller's responsibility to synchronize access to the task instance data by using the SyncRoot 
    // object (using a lock statement).
    public abstract class BaseTaskInstanceCache
    {
        /// <summary>
        /// Source name to be used for logging.
        /// </summary>
        private readonly string LoggingSource;

        /// <summary>
        /// Internal constructor.
        /// </summary>
        internal BaseTaskInstanceCache()
        {
            // The logging source is the concrete subclass name, so each derived cache logs under
            // its own name.
            LoggingSource = GetType().Name;
        }

        /// <summary>
        /// Returns an object which can be used for synchronizing the access to this object from multiple threads.
        /// </summary>
        public object SyncRoot
        {
            // The dictionary itself is the lock object, so callers locking SyncRoot and the
            // methods of this class share one monitor.
            get { return m_instances; }
        }

        /// <summary>
        /// Time interval during which the inactive cached object should be kept.
        /// </summary>
        private TimeSpan _entryRelease = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Lifetime added to an entry when it is released or touched; reads and writes go through
        /// SyncRoot so they match what Touch and ReleaseTaskInstance see.
        /// </summary>
        public TimeSpan EntryRelease
        {
            get { lock (SyncRoot) return _entryRelease; }
            set { lock (SyncRoot) _entryRelease = value; }
        }

        /// <summary>
        /// Returns the number of instances in the cache.
        /// </summary>
        public int Count { get { return m_instances.Count; } }


        [Obsolete("Do not use this object, use lock(SyncRoot)")]
        protected ReaderWriterLock m_lock = new ReaderWriterLock();

        // The database of the cached instances.
        protected readonly Dictionary<TaskInstanceGuid, BaseTaskInstanceCacheEntry> m_instances =
            new Dictionary<TaskInstanceGuid, BaseTaskInstanceCacheEntry>(128);

        /// <summary>
        /// Use this method to load task instances from database.
        /// NOTE: This method is called when the object is locked, so multiple threads
        /// are prevented from accessing it.
        /// </summary>
        /// <param name="taskInstanceGuid">The instance guid of the instance to be loaded.</param>
        /// <returns>Returns the loaded instance or null if the method failed to load the instance.</returns>
        protected abstract IBaseTaskExecutionInstance LoadTaskInstance(TaskInstanceGuid taskInstanceGuid);


        /// <summary>
        /// Reports false both when the guid is absent and when a cached entry holds a null
        /// instance.
        /// </summary>
        internal bool TryGetValue(TaskInstanceGuid taskInstanceGuid, out IBaseTaskExecutionInstance instance)
        {
            BaseTaskInstanceCacheEntry instanceCacheEntry;
            lock (SyncRoot)
            { instance = m_instances.TryGetValue(taskInstanceGuid, out instanceCacheEntry) ? instanceCacheEntry.Instance : null; }
            return instance != null;
        }

        /// <summary>
        /// Removes the entry without calling OnRemoveEntry, without disposing the instance and
        /// without logging.
        /// </summary>
        internal bool TryRemoveValue(TaskInstanceGuid taskInstanceGuid, out IBaseTaskExecutionInstance instance)
        {
            BaseTaskInstanceCacheEntry instanceCacheEntry;
            lock (SyncRoot)
            {
                if (m_instances.TryGetValue(taskInstanceGuid, out instanceCacheEntry))
                {
                    m_instances.Remove(taskInstanceGuid);
                    instance = instanceCacheEntry.Instance;
                    return true;
                }
                instance = null;
                return false;
            }
        }


        /// <summary>
        /// Gets the task instance from the collection. If the instance with the specified guid already exists in
        /// the collection the existing object is returned, otherwise the instance is loaded and added to the collection.
        /// </summary>
        /// <param name="taskInstanceGuid">GUID for a new or existing task instance.</param>
        /// <returns>Task execution engine instance associated with 
        /// the guid.</returns>
        public virtual IBaseTaskExecutionInstance GetTaskInstance(TaskInstanceGuid taskInstanceGuid)
        {
            lock (SyncRoot)
            {
                BaseTaskInstanceCacheEntry tiCacheEntry;
                if (m_instances.TryGetValue(taskInstanceGuid, out tiCacheEntry))
                {
                    return tiCacheEntry.Instance;
                }

                // Loading runs inside the lock, so concurrent callers for the same guid load it
                // only once; a null result is still cached, and later calls return that null
                // without loading again.
                IBaseTaskExecutionInstance instance = LoadTaskInstance(taskInstanceGuid);

                m_instances[taskInstanceGuid] = new BaseTaskInstanceCacheEntry(instance);
                if (instance != null)
                    TraceLoadedTaskInstance(instance);

                return instance;
            }
        }

        /// <summary>
        /// Moves the task instance into the area reserved for inactive instances.
        /// </summary>
        /// <param name="taskInstanceGuid">Guid for which the instance should be 
        /// moved to inactive area.</param>
        /// <param name="logger">Optional logger to log the removal to</param>
        /// <returns>Returns true if the instance is found, false if the guid is not found at all.</returns>
        public virtual bool ReleaseTaskInstance(TaskInstanceGuid taskInstanceGuid, IBufferedLog logger = null)
        {
            // Returns before taking the lock, so a null guid never reaches the dictionary lookup.
            if (taskInstanceGuid == null)
                return false;

            BaseTaskInstanceCacheEntry entry;
            lock (SyncRoot)
            {
                if (!m_instances.TryGetValue(taskInstanceGuid, out entry))
                    return false;
                // When ExpireIn returns false nothing is logged, but the entry was found, so the
                // result is still true.
                if (!entry.ExpireIn(_entryRelease))
                    return true;
            }

#pragma warning disable 612
            // Logging happens outside the lock; entry is a local reference, so it stays readable
            // even if cleanup removes it from the dictionary meanwhile.
            if (logger != null) { if (logger.Verbosity > 1) logger.AppendLine(16, entry.ExpirationLog(taskInstanceGuid)); }
#pragma warning restore 612
            else if (LogHelper.Caching > 1 && SellarixLog.IsTrace)
            {
                SellarixLog.ReportTraceWithSource(LoggingSource, "Releasing instance: [" + entry.Instance.NameHandlerTypeAbstract() + "] " +
                    entry.Instance.NameInstanceGuid() + ", expire time: " + entry.Expires.ToLocalTime());
            }
            return true;
        }

        /// <summary>
        /// Cleans up old instances and logs info about instances left in memory
        /// Is called from the cleanup thread
        /// </summary>
        public virtual void CleanupOldInstances()
        {
            // The whole expiry pass runs under the lock, so OnCleanupOldTaskInstances overrides
            // may assume exclusive access to m_instances.
            lock (SyncRoot)
            {
                OnCleanupOldTaskInstances();
            }
        }

        
        /// <summary>
        /// Check if task instance is an empty server instance.
        /// </summary>
        /// <param name="entry">Task instance cache enty to check.</param>
        /// <param name="now">Current time.</param>
        /// <param name="minCachingTime">Minimum interval between empty server instance creation and attempt to remove it.</param>
        /// <returns>true if task instance is an empty server instance, false otherwise</returns>
        private bool IsEmptyServerInstance(BaseTaskInstanceCacheEntry entry, DateTime now, TimeSpan minCachingTime)
        {
            // An entry with no instance counts as empty whatever its type, so null entries are
            // purged as well.
            IBaseTaskExecutionInstance instance = entry != null ? entry.Instance : null;
            if (instance == null)
                return true;

            if (String.Compare(instance.InstanceType, InstanceTypeNames.Server, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            // A server instance younger than minCachingTime is kept even without children, so a
            // newly created server is not dropped before its children are added.
            if (now - entry.CreateTime < minCachingTime)
                return false;

            Guid instanceGuid = instance.TaskInstanceGuid.SafeGuid();

            // Scans every entry for each candidate, so one pass costs O(n squared) in cache size.
            foreach (BaseTaskInstanceCacheEntry childEntry in this.m_instances.Values)
            {
                IBaseTaskExecutionInstance childInstance = childEntry.Instance;
                if (null != childInstance && childInstance.ParentTaskInstanceGuid == instanceGuid)
                    return false;
            }
            return true;
        }

        internal void RemoveEmptyServerInstances(TimeSpan minCachingTime)
        {
            try
            {
                List<KeyValuePair<TaskInstanceGuid, BaseTaskInstanceCacheEntry>> list;
                IBufferedLog logger;

                lock (SyncRoot)
                {
                    DateTime now = DateTime.UtcNow;

                    //search empty server tasks
                    list = m_instances.Where(entry => IsEmptyServerInstance(entry.Value, now, minCachingTime)).ToList();
                    if (list.Count > 0)
                    {
                        logger = BufferedLog.Cache(LoggingSource, "Expired empty server instances: ", list.Count);
                        try
                        {
                            foreach (var kvp in list)
                            {
                                try
                                {
                                    // The instance is taken before removal so it can be disposed
                                    // in finally even if OnRemoveEntry or Remove throws.
                                    IDisposable dispose = kvp.Value.Instance as IDisposable;
                                    try
                                    {
                                        // OnRemoveEntry returns true when it already logged the
                                        // instance as unfinished; the expiration line is then
                                        // skipped so it is not logged twice.
                                        bool bLog = OnRemoveEntry(kvp.Value, logger);

                                        //now remove instance from cache
                                        m_instances.Remove(kvp.Key);

#pragma warning disable 612
                                        if (!bLog && logger != null) { if (logger.Verbosity > 1) logger.AppendLine(16, kvp.Value.ExpirationLog(kvp.Key)); }
#pragma warning restore 612
                                    }
                                    finally
                                    {
                                        if (null != dispose) dispose.Dispose();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure on one entry is traced and the loop goes on with
                                    // the remaining entries.
                                    if (LogHelper.Caching > 0 && SellarixLog.IsTrace) { SellarixLog.ReportTrace(SellarixLog.ExceptionMessage("Failed to expire empty server instance: " + kvp.Value.ExpirationLog(kvp.Key), e)); }
                                }
                            }
                        }
                        finally { if (null != logger) logger.Dispose(); }

                        if (LogHelper.Caching > 0 && SellarixLog.IsProfile)
                        {
                            SellarixLog.ReportProfileWithSource(LoggingSource, "Expired empty server instances: " + list.Count +
                                ", cache size=" + m_instances.Count + ", total time=" + (DateTime.UtcNow - now));
                        }
                    }
                }
            }
            catch (Exception ex) { SellarixLog.ReportException(ex, "Empty server instances cleanup failed."); }
        }

        /// <summary>
        /// Expects the caller to hold SyncRoot, as CleanupOldInstances does; it takes no lock
        /// itself.
        /// </summary>
        protected virtual void OnCleanupOldTaskInstances()
        {
            try
            {
                List<KeyValuePair<TaskInstanceGuid, BaseTaskInstanceCacheEntry>> list;
                IBufferedLog logger;

                // One fixed instant is used for every entry, so the selection is consistent and
                // total time is measured from it.
                DateTime now = DateTime.UtcNow;//instant, when to start expiring old instances

                //search old entries
                list = m_instances.Where(entry => entry.Value.IsExpired(now)).ToList();
                if (list.Count > 0)
                {
                    logger = BufferedLog.Cache(LoggingSource, "Expired task instances: ", list.Count);
                    try
                    {
                        foreach (var kvp in list)
                        {
                            try
                            {
                                bool bLog = OnRemoveEntry(kvp.Value, logger);

                                //now remove instance from cache
                                m_instances.Remove(kvp.Key);

#pragma warning disable 612
                                if (!bLog && logger != null) { if (logger.Verbosity > 1) logger.AppendLine(16, kvp.Value.ExpirationLog(kvp.Key)); }
#pragma warning restore 612
                            }
                            catch (Exception e)
                            {
                                if (LogHelper.Caching > 0 && SellarixLog.IsTrace) { SellarixLog.ReportTrace(SellarixLog.ExceptionMessage("Failed to expire task instance: " + kvp.Value.ExpirationLog(kvp.Key), e)); }
                            }
                        }
                    }
                    finally { if (null != logger) logger.Dispose(); }

                    if (LogHelper.Caching > 0 && SellarixLog.IsProfile)
                    {
                        SellarixLog.ReportProfileWithSource(LoggingSource, "Expired task instances: " + list.Count +
                            ", cache size=" + m_instances.Count + ", total time=" + (DateTime.UtcNow - now));
                    }
                }
            }
            catch (Exception ex) { SellarixLog.ReportException(ex, "Task instances cleanup failed."); }
        }

        /// <summary>
        /// Returns true only for a non-null instance that has neither succeeded nor failed; that
        /// warning goes to the buffered log when given, else straight to the warning log.
        /// </summary>
        internal virtual bool OnRemoveEntry(BaseTaskInstanceCacheEntry entry, IBufferedLog logger)
        {
            IBaseTaskExecutionInstance instance = entry.Instance;
            if (instance != null && !instance.IsSucceededOrFailed())
            {
                string message = " [" + instance.NameHandlerTypeAbstract() + "] " +
                    instance.NameInstanceGuid() + ", status: " + instance.InstanceStatus;
                if (logger != null) { logger.AppendLine(2, message); }
                else { SellarixLog.ReportWarningWithSource(LoggingSource, message); }
                return true;
            }
            return false;
        }

        protected internal void TraceLoadedTaskInstance(IBaseTaskExecutionInstance instance)
        {
            if (LogHelper.Caching > 1 && SellarixLog.IsTrace)
            {
                SellarixLog.ReportTraceWithSource(LoggingSource, "Existing " + instance.NameHandlerTypeAbstract() + " instance is loaded to cache: " + instance.NameInstanceGuid() +
                    ",\n resource: " + instance.ResourceGuid +
                    ",\n instance type: " + instance.InstanceType +
                    ",\n task version: " + instance.TaskVersionGuid +
                    (instance.JobNodeGuid != Guid.Empty ? ",\n job node: " + instance.JobNodeGuid : null) +
                    (instance.ParentTaskInstanceGuid != Guid.Empty ? ",\n parent instance: " + instance.ParentTaskInstanceGuid : null) +
                    ",\n expiration date: " + m_instances.Expires(instance.TaskInstanceGuid).ToLocalTime() +
                    (LogHelper.Caching > 2 ? "\n" + Environment.StackTrace : null));
            }
        }

        /// <summary>
        /// Extends only when less than one release interval remains. With a 30 minute interval and
        /// 10 minutes left, expiry moves 30 minutes later, giving 40; with 45 left it stays.
        /// </summary>
        internal bool Touch(TaskInstanceGuid taskInstanceGuid)
        {
            lock (SyncRoot)
            {
                BaseTaskInstanceCacheEntry entry;
                if (!m_instances.TryGetValue(taskInstanceGuid, out entry))
                    return false;

                TimeSpan remainingTime = entry.Expires - DateTime.UtcNow;
                if (remainingTime < _entryRelease)
                    entry.Expires += _entryRelease;

                return true;
            }
        }


        internal ICollection<T> CollectValues<T>(Func<T, bool> isApplicable = null) where T : class
        {
            // The unlocked check is only a shortcut for an empty cache and is repeated under the
            // lock.
            if (m_instances.Count <= 0)
                return null;
            lock (SyncRoot)
            {
                if (m_instances.Count <= 0)
                    return null;
                // Returns null, not an empty list, when the cache is empty or nothing matches.
                List<T> list = null;
                foreach (BaseTaskInstanceCacheEntry entry in m_instances.Values)
                {
                    T obj = entry.Instance as T;
                    if (obj != null && (isApplicable == null || isApplicable.Invoke(obj)))
                    {
                        if (list == null)
                            list = new List<T>(3);
                        list.Add(obj);
                    }
                }
                return list;
            }
        }

    }

    /// <summary>
    /// Extensions for base task execution instance cache.
    /// </summary>
    internal static class BaseTaskInstanceCacheExtensions
    {
        public static DateTime Expires(this IDictionary<TaskInstanceGuid, BaseTaskInstanceCacheEntry> me, TaskInstanceGuid guid)
        {
            BaseTaskInstanceCacheEntry entry;
            if (me != null && me.TryGetValue(guid, out entry) && entry != null)
                return entry.Expires;
            // DateTime.MinValue marks a missing dictionary, guid or entry.
            return DateTime.MinValue;
        }

        public static string ExpirationLog(this BaseTaskInstanceCacheEntry me, BrarezaGuid guid)
        {
            if (me == null) return null;

            IBaseTaskExecutionInstance instance = me.Instance;
            if (instance == null)
                return " [" + (guid != null ? guid.ToString() : "<null>") + "] <null>";
            return " [" + instance.NameHandlerTypeAbstract() + "] " + instance.NameInstanceGuid() + ", expires at: " +
                me.Expires.ToLocalTime() + ", status: " + instance.InstanceStatus;
        }

        public static string ExpirationLog(this BaseTaskInstanceCacheEntry me)
        {
            return ExpirationLog(me, null);
        }
    }

}
