namespace Brareza.DotNetLib.Logging
{
    /// <summary>
    /// Well known loggin check.
    /// </summary>
    internal static class LoggingModules
    {
        /// <summary>
        /// Mail thread of the service.
        /// </summary>
        internal const string General = "General";

        /// <summary>
        /// For tokens.
        /// </summary>
        internal const string Tokens = "Tokens";

        /// <summary>
        /// For registration.
        /// </summary>
        internal const string ClientRegistration = "ClientRegistration";

        /// <summary>
        /// Task execution.
        /// </summary>
        internal const string TaskExecution = "TaskExecution";

        /// <summary>
        /// Thread pooling
        /// </summary>
        internal const string ThreadPooling = "ThreadPooling";

        /// <summary>
        /// Task status reporting.
        /// </summary>
        internal const string TaskStatusReporting = "TaskStatusReporting";

        /// <summary>
        /// Remote client task manager.
        /// </summary>
        internal const string RemoteClientTaskManager = "RemoteClientTaskManager";

        /// <summary>
        /// Remote client task queue.
        /// </summary>
        internal const string RemoteClientTaskQueue = "RemoteClientTaskQueue";

        /// <summary>
        /// Base client task reporting.
        /// </summary>
        internal const string BaseClientTaskReporting = "BaseClientTaskReporting";

        /// <summary>
        /// Capturing performance of the RC.
        /// </summary>
        internal const string PerformanceMonitor = "PerformanceMonitor";

        /// <summary>
        /// Caching.
        /// </summary>
        internal const string Caching = "Caching";

        /// <summary>
        /// For scoket watch thread.
        /// </summary>
        internal const string SocketWatchThread = "SocketWatchThread";

        /// <summary>
        /// Garbage collection.
        /// </summary>
        internal const string GarbageCollect = "GarbageCollect";

        /// <summary>
        /// Client task server module.
        /// </summary>
        internal const string ClientTaskServer = "ClientTaskServer";

        /// <summary>
        /// Timings and statistics.
        /// </summary>
        internal const string Statistics = "Statistics";

        /// <summary>
        /// Tickle reading.
        /// </summary>
        internal const string Tickle = "Tickle";

        /// <summary>
        /// Logging for inner-process remoting.
        /// </summary>
        internal const string InnerProcessRemoting = "InnerProcessRemoting";
    }
}
