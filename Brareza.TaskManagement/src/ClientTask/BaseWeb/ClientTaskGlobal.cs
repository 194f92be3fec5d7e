/*
 * Keeps a process-wide GuidObjectCache and a timer that prunes it in the background. Initialize
 * replaces any earlier timer with one that first fires after three minutes and then every three
 * minutes, removing dead entries and entries not used during the last five minutes. Dispose only
 * logs a verbose message and releases nothing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.Threading;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Logging;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.Profiling.Support;
using Brareza.TaskManagement.Common;
using SafeOps = Brareza.Diagnostics.Utility.SafeOps;

namespace Brareza.TaskManagement.ClientTask.BaseWeb
{
    [Obsolete("Interface IDisposable is not in use since 7.5 SP1")]
    public class ClientTaskGlobal : IDisposable
    {
        protected static object RemotingClientLocker = new object();

        protected Exception m_StartupException;

        protected static GuidObjectCache m_taskCache = new GuidObjectCache();
        public static GuidObjectCache TaskCache
        {
            get { return m_taskCache; }
        }

        protected static Timer m_taskCacheCleanupTimer;

        /// <summary>
        /// Any exception is logged and swallowed, because an exception escaping a thread-pool timer
        /// callback would end the process.
        /// </summary>
        protected static void CleanupTaskCache(Object unusedState)
        {
            try
            {
                TaskCache.CleanupDeadObjects();
                // With a run at 10:08 local time, entries last used before 10:03 are removed.
                TaskCache.CleanupObjectsUnusedBeforeTime(DateTime.Now.Subtract(new TimeSpan(0, 5, 00)));
            }
            catch(Exception exc)
            {
                SellarixLog.ReportException(exc, "Error cleaning up task cache");
            }
        }

        [Obsolete("Not in use since 7.5. SP1")]
        public virtual void Dispose()
        {
            try
            {
                if (EventLog.IsVerbose)
                    EventLog.ReportVerbose("Disposing...", "ClientTaskGlobal");
            }
            catch
            {
            }
        }

        public void Initialize()
        {
            try
            {
                if (EventLog.IsVerbose)
                    EventLog.ReportVerbose("Initializing...", this.GetType().Name);
            }
            finally
            {
                // Running in finally means the timer is replaced even if the logging above throws,
                // and releasing the previous one first keeps repeated Initialize calls from
                // leaving several timers running.
                SafeOps.SafeDispose(ref m_taskCacheCleanupTimer);

                // 180000 ms is three minutes, used as both the first delay and the period.
                m_taskCacheCleanupTimer = new Timer(CleanupTaskCache, null, 180000, 180000);
            }
        }
    }
}
