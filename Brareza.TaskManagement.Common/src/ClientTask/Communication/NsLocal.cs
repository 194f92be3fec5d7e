/*
 * Decides once per process whether the task server runs in the same process as the notification
 * server, by checking whether a notification server type can be bound, and caches the answer.
 */
using System;
using System.Threading;
using Brareza.DotNetLib.Constructs;
using Brareza.DotNetLib.Logging;

namespace Brareza.TaskManagement.Common.ClientTask.Communication
{
    internal static class NsLocal
    {
        private static readonly NsReflectedType NsType =
          new NsReflectedType("Brareza.TaskManagement.Data.NotificationServerLocalConnection, Brareza");

        private static bool? _isLocal = null;
        public static bool IsLocal
        {
            get
            {
                if (_isLocal != null)
                {
                    return (bool)_isLocal;
                }
                // Double-checked locking on NsType: a second thread waiting here finds the cached
                // value and returns it.
                lock (NsType)
                {
                    if (_isLocal != null)
                    {
                        return (bool)_isLocal;
                    }
                    bool isSmBound = (NsType.Bind(false) != null);
                    Thread.MemoryBarrier();
                    // A false result is cached too, so a failed bind is never retried.
                    _isLocal = new Nullable<bool>(isSmBound);
                    if (SellarixLog.IsTrace)
                    {
                        SellarixLog.ReportTraceWithSource("NsLocal", $"Task server to NS locality resolved: {(isSmBound ? "local" : "remote")}", new object[0]);
                    }
                    return isSmBound;
                }
            }
        }
    }
}
