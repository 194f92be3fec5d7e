/*
 * Runs the task server's server-side execution engine: it starts the engine on a background
 * thread, runs a polling loop that waits for work events, and answers work queries by reading
 * pending task instance requests from the database. Resource merges are applied to the database
 * first, then to the in-memory request lists, executing threads and the instance cache.
 * Maintenance in OnProcess occasionally purges old merge data and launches an on-demand cleanup
 * task when the number of task instances passes a threshold. Most overrides wrap the base engine
 * call in a profiling scope and an admin database context. Start must run before the loop; it sets
 * the static Instance that other code reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml;
using Brareza.Common.Threading;
using Brareza.Database;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Configuration;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;
using Brareza.DotNetLib.Xml;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.NS.Configuration;
using Brareza.NS.Configuration.Constructs;
using Brareza.NS.Security;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Tickle;
using Brareza.TaskManagement.Common.Configuration;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.Maintenance;
using Brareza.TaskManagement.Performance;
using Brareza.TaskManagement.ClientTask.Tickle;
using System.Linq;

namespace Brareza.TaskManagement.ServerTasks
{
    /// <summary>
    /// Server-side engine built on TaskExecutionEngine. Its resource GUID, performance categories
    /// and check-for-work event name are fixed values shared by every instance of the class.
    /// </summary>
    [Guid("9084F30F-6682-44e8-9344-4F88E4C9B608")]
    public class ServerTaskManager : TaskExecutionEngine
    {
        /// <summary>
        /// Builds the reply to a task server's work query. Each named element of the request XML is
        /// routed to the host engine, and only non-empty result lists are put into the returned
        /// table.
        /// </summary>
        private sealed class GetServerTaskRequestsData : GetTaskRequestsData
        {
            /// <summary>
            /// Engine whose database queries produce the request lists; set once in the
            /// constructor.
            /// </summary>
            private readonly ServerTaskManager _host;

            /// <summary>
            /// Passes this class's log category and the client task server log setting to the base,
            /// so messages from the base are logged under the engine's category.
            /// </summary>
            public GetServerTaskRequestsData(ServerTaskManager host, Guid taskServerGuid, string requestXml)
                : base(taskServerGuid, requestXml, ServerTaskManager.LogCategory, LogHelper.ClientTaskServer)
            {
                _host = host;
            }

            /// <summary>
            /// Called with each request element name. Names other than "merge", "normal" and
            /// "emergency" match no case and add nothing to the result.
            /// </summary>
            protected override void Get(Hashtable result, XmlNode xr, string name)
            {
                switch (name)
                {
                    case "merge":
                        GetMerges(result, xr, name);
                        break;

                    case "normal":
                        GetInstanceRequests(result, xr, name);
                        break;

                    case "emergency":
                        GetEmergencyInstanceRequests(result, xr, name);
                        break;
                }
            }

            /// <summary>
            /// The lambda gets maxRequests from WithMaxRequests. When the host is this class,
            /// GetEmergencyDatabaseWorkToDo returns null, so the "emergency" key is never set.
            /// </summary>
            private void GetEmergencyInstanceRequests(Hashtable result, XmlNode xr, string name)
            {
                List<TaskInstanceRequest> emergencyList;
                emergencyList = WithMaxRequests<TaskInstanceRequest, List<TaskInstanceRequest>>(xr, (maxRequests) => _host.GetEmergencyDatabaseWorkToDo(maxRequests));
                // A null or empty list leaves the key absent, so the caller can tell that there is
                // no work by the key being missing.
                if (emergencyList != null && emergencyList.Count > 0)
                {
                    result[name] = emergencyList;
                }
            }

            /// <summary>
            /// Fetches normal work through the host's bounded GetDatabaseWorkToDo, so paused
            /// activities and the configured query limit apply here too.
            /// </summary>
            private void GetInstanceRequests(Hashtable result, XmlNode xr, string name)
            {
                List<TaskInstanceRequest> ir;
                ir = WithMaxRequests<TaskInstanceRequest, List<TaskInstanceRequest>>(xr, (maxRequests) => _host.GetDatabaseWorkToDo(maxRequests));
                if (ir != null && ir.Count > 0)
                {
                    result[name] = ir;
                }
            }

            private static void GetMerges(Hashtable result, XmlNode xr, string name)
            {
                // Hands merge collection to the shared client-merge routine, passing null as its
                // first argument and the same result table and element name.
                NotificationServerLocalConnection.GetClientMerges(null, result, xr, name);
            }
        }

        /// <summary>
        ///   <c>ServerTaskManager</c> constructor.  No need to pass in anything because it doesn't make use of any activators.
        /// </summary>
        public ServerTaskManager()
        {
            // Default configuration that EngineStartupThreadProcessing later replaces with the one
            // loaded from the task management configuration file.
            m_configuration = new ServerTaskExecutionEngineConfiguration();
            // Display name used for LoggingSource in this engine's log messages.
            LoggingSourceFullName = "Server Task Manager";
        }

        /// <summary>
        ///   Signals the work event so that the engine checks for pending work.
        /// </summary>
        public static void CheckForTasksToProcess()
        {
            // If the service has not created the named event, OpenExisting throws. The failure is
            // then logged as a warning and not passed to the caller, so callers can signal the
            // engine without handling errors.
            try
            {
                // Only Modify rights are requested, which is enough to call Set on the handle. The
                // using block closes this process's handle right after signalling.
                using (var workEvent = EventWaitHandle.OpenExisting(ServerTaskManagerCheckForWorkEventName, EventWaitHandleRights.Modify))
                {
                    workEvent.Set();
                }
            }
            catch (Exception ex)
            {
                EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to set work event. Restart Brareza Object Host Service.", ex);
            }
        }

        #region Static literals

        /// <summary>
        ///   Name of event used to wake up and signal shutdown.  
        /// </summary>
        public static string ServerTaskManagerCheckForWorkEventName
        {
            // The Global\ prefix puts the event in the Windows kernel namespace shared by all
            // sessions, so processes in other sessions can open the same event.
            get { return "Global\\ServerTaskManagerCheck"; }
        }

        /// <summary>
        /// Ties the base engine's wait-for-work event to the name that CheckForTasksToProcess
        /// signals.
        /// </summary>
        protected override string CheckForWorkEventName
        {
            get { return ServerTaskManagerCheckForWorkEventName; }
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Log and profiling category used throughout this class and passed to the merge helpers
        /// and the nested request class.
        /// </summary>
        private const string LogCategory = "ServerTaskManager";

        /// <summary>
        /// Background thread that performs the slow engine startup; OnStop shuts it down.
        /// </summary>
        protected Thread m_engineStartupThread;
        /// <summary>
        /// Loaded configuration; its ServerTaskManagerConfiguration supplies the engine
        /// configuration.
        /// </summary>
        protected TaskManagementConfiguration m_taskManagementConfig;

        /// <summary>
        /// Merge switch read by IsMergeEnabled; with the default of 0, merges are skipped.
        /// </summary>
        private static readonly IntConfigurationSetting TaskManagementMerges = new IntConfigurationSetting("TaskManagementMerges", 0);

        /// <summary>
        /// Version item resolved to the CleanupTaskDataTask that CheckTrimTaskInstances inspects
        /// and runs.
        /// </summary>
        private static readonly ItemVersionGuid CleanupTaskDataVersionGuid = new TaskVersionGuid("e8a1a9ac-e53b-49a0-8cfb-f562db20bccb");

        /// <summary>
        /// Instance GUID returned by the most recent on-demand cleanup run started by
        /// RunCleanupTaskDataTask.
        /// </summary>
        private TaskInstanceGuid m_lastCleanupTaskDataInstance = TaskInstanceGuid.EmptyInstance;

        /// <summary>
        /// Gate for PurgeMergeData, so the purge runs at most about once every two hours.
        /// </summary>
        private readonly TimeoutCheck _purgeMergeDataCheck = new TimeoutCheck(TimeSpan.FromHours(2), true);

        /// <summary>
        /// Starts at construction time, so the first OnProcess after construction passes the
        /// 30-minute gate in CheckTrimTaskInstances.
        /// </summary>
        private DateTime m_nextCleanupTaskDataCheck = DateTime.UtcNow;
        #endregion

        #region Accessors

        /// <summary>
        /// Adds cache sizes under a "caches" element after the base statistics. The element is
        /// always written, but each attribute only for a collection that exists.
        /// </summary>
        internal override void ProduceStatistics(XmlWriter writer)
        {
            base.ProduceStatistics(writer);

            using (new ElementWriter(writer, "caches"))
            {
                if (m_instanceCache != null)
                {
                    writer.WriteAttributeString("instances", m_instanceCache.Count.ToString(CultureInfo.InvariantCulture));
                }

                if (m_executingTaskThreads != null)
                {
                    writer.WriteAttributeString("threads", m_executingTaskThreads.Count.ToString(CultureInfo.InvariantCulture));
                }

                if (m_taskWakeupMap != null)
                {
                    writer.WriteAttributeString("wakeups", m_taskWakeupMap.Count.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Answers a serialized work query. The request data object is built with this engine's
        /// resource GUID and returns a table keyed by request element name: "normal" or "merge",
        /// and "emergency" only if that list is non-empty.
        /// </summary>
        protected override Hashtable GetDatabaseWorkToDo(string requestXml)
        {
            using (var cp = CodeProfiler.StartProfiling(this, "GetDatabaseWorkToDoV5"))
            using (AdminDatabaseContext.GetTopContext())
            using (var current = new GetServerTaskRequestsData(this, ResourceGuid.SafeGuid(), requestXml))
            {
                // The profiler handle is null when profiling is off, so attachments are guarded.
                if (cp != null) CodeProfiler.Attach(cp, "max", current.MaxRequests);

                var ret = current.Get();

                if (cp != null) CodeProfiler.AttachPositiveCount(cp, "results", ret);
                return ret;
            }
        }

        /// <summary>
        /// A null or row-less table returns early, so the base is called only when there are rows
        /// to merge.
        /// </summary>
        protected override void PerformMerges(DataTable dt)
        {
            if (dt == null || dt.Rows.Count <= 0)
            {
                return;
            }
            base.PerformMerges(dt);
        }

        /// <summary>
        /// Any non-zero setting enables merges. For example, 0 gives false, while 1 or -1 gives
        /// true.
        /// </summary>
        internal static bool IsMergeEnabled
        {
            get
            {
                // Check setting.
                if (TaskManagementMerges.Value == 0)
                {
                    return false;
                }
                return true;
            }
        }

        #endregion

        #region Methods

        
        /// <summary>
        /// Order matters: the base merge runs first, then the database tables, then the in-memory
        /// skipped, pending and executing lists, and the instance cache last. When merges are
        /// disabled, nothing here runs, and the skip is logged only at high verbosity.
        /// </summary>
        protected internal override void PerformMerge(ITsResourceMergeRequest req)
        {
            if (!IsMergeEnabled)
            {
                if (ServerTaskVerboseLevel.High)
                {
                    EventLog.ReportProfile("Merge request skipped (TM merges disabled): " + req, LoggingSource);
                }
                return;
            }
            if (ServerTaskVerboseLevel.Medium)
            {
                EventLog.ReportProfile("Serving merge request: " + req, LoggingSource);
            }

            base.PerformMerge(req);

            // Returns at once if the request is null or already marked DbMerged, so a merge
            // already applied during startup is not repeated.
            MergeDatabase(req);

            OnMerge(req, m_skippedRequestList, "skipped instance request");
            OnMerge(req, m_pendingRequestList, "pending instance request");
            OnMerge(req, m_executingTaskThreads, "executing task thread");

            TsResourceMergeHelper.OnMerge(req, GetMergeHandlers(m_instanceCache), "cached server task instance", LogCategory, LogHelper.ClientTaskServer);
        }

        /// <summary>
        /// Overload for plain collections such as the request lists: builds merge handlers from the
        /// elements and applies the request to them.
        /// </summary>
        private static void OnMerge<T>(ITsResourceMergeRequest req, ICollection<T> source, string sourceEntityName)
        {
            TsResourceMergeHelper.OnMerge(req, TsResourceMergeHelper.GetMergeHandlersLocked(source, sourceEntityName, LogCategory, LogHelper.ClientTaskServer), sourceEntityName, LogCategory, LogHelper.ClientTaskServer);
        }

        /// <summary>
        /// Overload for dictionaries such as m_executingTaskThreads: the handlers come from the
        /// dictionary values, not the keys.
        /// </summary>
        private static void OnMerge<T, TK>(ITsResourceMergeRequest req, IDictionary<T, TK> source, string sourceEntityName)
        {
            TsResourceMergeHelper.OnMerge(req, TsResourceMergeHelper.GetMergeHandlersFromValuesLocked(source, sourceEntityName, LogCategory, LogHelper.ClientTaskServer), sourceEntityName, LogCategory, LogHelper.ClientTaskServer);
        }

        /// <summary>
        /// Collects the cached instances that implement ITsResourceMergeHandler, so only those
        /// instances take part in the merge.
        /// </summary>
        private static ICollection<ITsResourceMergeHandler> GetMergeHandlers(BaseTaskInstanceCache cache)
        {
            return cache.CollectValues<ITsResourceMergeHandler>(null);
        }


        #region OnResourceMergeComplete

        /// <summary>
        /// The finally block makes sure remote task servers are tickled even if the base completion
        /// throws. The exception still propagates after the tickle.
        /// </summary>
        internal override void OnResourceMergeComplete(ITsResourceMergeRequestData data)
        {
            try
            {
                base.OnResourceMergeComplete(data);
            }
            finally
            {
                // Tickles only when there are remote servers and a tickle host exists. Without a
                // host, no message is sent and no error is raised.
                if (data.RemoteTaskServers.Count > 0)
                {
                    ClientTaskTickleHost host = ClientTaskTickleHost.Instance;
                    if (host != null)
                    {
                        host.SendTickle(MessageType.TaskMergesReady, false, data.RemoteTaskServers);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Catch-up step run at engine start. It applies every stored merge request not yet merged,
        /// and a null or empty result means there is nothing to do.
        /// </summary>
        private void MergeDatabase()
        {
            using (var cp = CodeProfiler.StartProfiling(LoggingSource, "MergeDatabase"))
            using (AdminDatabaseContext.GetTopContext())
            {
                var merges = DataAccessLayer<TaskServer>.Instance.GetUnmergedMerges();
                if (merges == null || merges.Count <= 0)
                {
                    return;
                }

                if (EventLog.IsVerbose)
                {
                    EventLog.ReportVerbose("Applying " + merges.Count + " unprocessed merge requests into database structures...",
                                           LoggingSource);
                }

                // Wraps the raw merge rows so they can be enumerated as requests; each one goes
                // through the single-request overload, which skips requests already marked
                // DbMerged.
                using (var current = new TsResourceMergeRequestData(merges.Merges))
                {
                    foreach (ITsResourceMergeRequest req in current)
                    {
                        MergeDatabase(req);
                    }
                }
            }
        }

        /// <summary>
        /// Applies one merge to the database tables, then marks it merged.
        /// </summary>
        private void MergeDatabase(ITsResourceMergeRequest req)
        {
            if (req == null || req.DbMerged)
            {
                return;
            }

            using (var cp = CodeProfiler.StartProfiling(LoggingSource, "MergeDatabase"))
            {
                if (cp != null)
                {
                    CodeProfiler.Attach(cp, "req", req);
                }

                // We need to merge the database in first.
                AdminDatabaseContext.PerformTransactedDeadlockRetry(ctx =>
                {
                    var dal = DataAccessLayer<TaskServer>.Instance;
                    dal.MergeResources(req.Id);
                }
                , "Merging task data for resources", LoggingSource);

                // Runs only after the transacted merge call returns. If that call throws, the
                // request stays unmarked and the catch-up merge at the next engine start picks it
                // up again.
                DataAccessLayer<TaskServer>.Instance
                                                           .MarkMerged(req.Id);
            }
        }


        #region Singleton

        /// <summary>
        /// Set by Start to the most recently started engine; the getter returns it without locking.
        /// </summary>
        private static ServerTaskManager _instance;

        internal static ServerTaskManager Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        /// <summary>
        /// Get the BrarezaResourceGuid associated with this ResourceManager.
        /// </summary>
        public override BrarezaResourceGuid ResourceGuid
        {
            // Every instance reports the same resource GUID, built once from Core.NSResourceGuid.
            get { return NsResourceGuid; }
        }

        private static readonly BrarezaResourceGuid NsResourceGuid = new BrarezaResourceGuid(Core.NSResourceGuid);
        #endregion

        #region ProfilingCategories
        protected override string TaskOperationPerformanceCategory
        {
            get { return "Task Server - Server Engine Operations"; }
        }

        protected override string TaskEnginePerformanceCategory
        {
            get { return "Task Server - Server Engine"; }
        }

        protected override string TaskPerformanceCategory
        {
            get { return "Task Server - Server Engine Tasks"; }
        }
        #endregion

        #region Engine thread mgnt

        /// <summary>
        /// Returns quickly. The real startup runs on a background thread, so a slow load of
        /// configuration or database does not block the caller.
        /// </summary>
        public override void Start(string configPath)
        {
            if (_instance != null && !Object.ReferenceEquals(this, _instance))
            {
                // There were 2 instances of the class
                // this can be the side effect of the system upgrade
                // we got to kill the first one
                SellarixLog.ReportErrorWithSource(LogCategory, "Found previous instance of " + GetType() +
                                              ", killing it...");
                // Disposes the older instance before this one takes its place, so only one engine
                // stays registered as Instance.
                SafeOps.SafeDispose(ref _instance);
            }

            _instance = this;

            // create and start the engine thread asynchronously
            m_engineStartupThread = new Thread(EngineStartupThreadProcessing) { Name = "ServerTaskManagerEngineStartup", IsBackground = true };
            // A background thread does not keep the process alive if shutdown happens while
            // startup is still running.
            m_engineStartupThread.Start();
        }

        /// <summary>
        /// Loads the configuration, swaps it in as the engine configuration, starts the base engine
        /// under the service identity, then starts the deadlock counter. A failure at any step
        /// skips the steps after it.
        /// </summary>
        private void EngineStartupThreadProcessing()
        {
            try
            {
                if (EventLog.IsProfile)
                    EventLog.ReportProfile("Server Task Manager engine startup thread is started", LogCategory);

                EventLog.ReportInfo("Server Task Manager is starting...");

                m_taskManagementConfig = new TaskManagementConfiguration(true);
                ((BaseXmlConfigurationObject)m_taskManagementConfig).Load();

                // Replaces the default configuration from the constructor. It must happen before
                // base.Start so the engine starts with the loaded limits.
                m_configuration = m_taskManagementConfig.ServerTaskManagerConfiguration.TaskExecutionEngine;

                using (Impersonate.ImpersonateAsSvc())
                {
                    base.Start(null);
                }

                DeadlockPerformanceCounter.Start();

                EventLog.ReportInfo("Server Task Manager is successfully started; \n configuration: " +
                    ((BaseXmlConfigurationObject)m_taskManagementConfig).ConfigFilePath);
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the abort, so aborting this thread ends it without the
                // exception escaping the thread.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                // Exceptions caused by shutdown end the thread silently; any other exception is
                // logged as an error.
                if (ex.IsShutdownException())
                {
                    return;
                }
                EventLog.ReportError(SellarixLog.ExceptionMessage("Server Task Manager engine startup thread terminating unexpectedly" + SellarixPerformance.ShutdownSuffix, ex), LogCategory);
            }
            finally
            {
                if (EventLog.IsProfile)
                    EventLog.ReportProfile("Server Task Manager engine startup thread is stopped" + SellarixPerformance.ShutdownSuffix, LogCategory);
            }
        }

        /// <summary>
        /// The base stop runs first, and the startup thread is shut down afterward, with 3000
        /// passed to SafeOps.Shutdown.
        /// </summary>
        protected internal override void OnStop()
        {
            base.OnStop();

            SafeOps.Shutdown(ref m_engineStartupThread, 3000);
        }

        /// <summary>
        /// Shutdown errors are logged, not thrown. If base.Stop throws,
        /// DeadlockPerformanceCounter.Stop and the final info message are skipped.
        /// </summary>
        public override void Stop()
        {
            try
            {
                EventLog.ReportInfo("Server Task Manager is shutting down...");

                base.Stop();

                DeadlockPerformanceCounter.Stop();

                EventLog.ReportInfo("Server Task Manager is shutted down");
            }
            catch (Exception ex)
            {
                EventLog.ReportException(EventLog.SEVERITY_ERROR, "Can't properly shutdown the Server Task Manager", ex);
            }
        }

        #endregion



        /// <summary>
        /// Outer loop: if activities are paused, it logs the skip. Otherwise it restarts stored
        /// requests and enters the inner wait loop, which only exits on shutdown or stop. After any
        /// failure or pause, it waits up to 20000 ms on the stop handles before trying again.
        /// </summary>
        protected override void RunTaskExecutionEngineLoop()
        {
            SecurityContextManager.SetContextData();

            var stopWait = new WaitHandle[]{SellarixPerformance.ShutdownEvent, m_eventStop};
            // The zero-timeout check of the shutdown and stop handles polls them without blocking,
            // so the loop exits promptly once either is signalled.
            while (!SellarixPerformance.IsShuttingDown && !SellarixPerformance.WaitOne(stopWait, 0))
            {
                try
                {
                    if (Core.PauseActivities)
                    {
                        PausedPendingWorkProcessingMessage.Execute(LogCategory, "Pending work processing skipped because of paused activities", 0);
                    }
                    else
                    {
                        // Runs once per outer pass, before waiting, so requests left in the
                        // database are restarted. Its own failures are logged inside it and do not
                        // stop the loop.
                        RestartTaskServerRequests();

                        //restore pending requests stored in DB
                        while (!SellarixPerformance.IsShuttingDown && !SellarixPerformance.WaitOne(stopWait, 0))
                        {
                            try
                            //loop until shutdown is requested
                            {
                                WaitForEvents(); //wait for event of pending request before calling get database work and so on.
                            }
                            catch (ThreadAbortException)
                            {
                                // A thread abort is rethrown so it can end the loop, while other
                                // inner failures are only logged and the wait is repeated.
                                throw;
                            }
                            catch (Exception ex)
                            {
                                EventLog.ReportException("Task Execution Engine inner loop cycle failed.",
                                                         ex);
                            }
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (SqlException ex)
                {
                    // Database errors during setup are logged as warnings, and the outer loop
                    // retries after its 20000 ms wait.
                    EventLog.ReportException(EventLog.SEVERITY_WARNING,
                        "Database exception while processing tasks - this normally ocurrs during setup and/or configuration.", ex);
                }
                catch (DatabaseNotReadyException ex)
                {
                    EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to start tasks - database is not ready.", ex);
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Exception during RunTaskExecutionEngineLoop.", ex);
                }
                //restart the loop to restore tasks that where pending request. get database work and so on
                SellarixPerformance.WaitOne(stopWait, 20000);
            }
        }

        #region OnProcess

        /// <summary>
        /// Maintenance runs only when activities are not paused, all inside one admin database
        /// context, with the base maintenance first and trimming second.
        /// </summary>
        protected override void OnProcess()
        {
            using (CodeProfiler.StartProfiling(LogCategory, "DoTaskMaintenance"))
            {
                if (!Core.PauseActivities)
                {
                    using (AdminDatabaseContext.GetTopContext())
                    {
                        base.OnProcess();

                        CheckTrimTaskInstances();
                    }
                }
                else
                {
                    if (EventLog.IsVerbose && LogHelper.TaskExecution > 0)
                    {
                        EventLog.ReportVerbose("Skipping check because of paused activities");
                    }
                }
            }
        }

        #endregion

        #region Cached task instance data optional purging by the task server

        /// <summary>
        /// Check if there are too many task instances in the database and if we need to start cleaning up task data
        /// </summary>
        private void CheckTrimTaskInstances()
        {
            try
            {
                //Don't check too often
                if (DateTime.UtcNow <= m_nextCleanupTaskDataCheck)
                {
                    return;
                }

                // Runs before the cleanup-task checks, so merge data is purged even when on-demand
                // cleanup is off. It has its own two-hour gate as well.
                PurgeMergeData();

                // The cast throws if the version item is not a CleanupTaskDataTask; the catch
                // below logs that failure.
                CleanupTaskDataTask ctd = (CleanupTaskDataTask)VersionItem.GetVersion(CleanupTaskDataVersionGuid);
                if (!ctd.MOnDemandTaskCleanup)
                {
                    return;
                }
                int population = CleanupTaskDataTask.GetCleanupPopulation();
                if (population <= 0)
                {
                    return;
                }
                int limit = ctd.MaxWorkingTaskInstances;
                int triggerLowerLimit = limit + limit/10;

                EventLog.ReportInfo("Task data cleanup: current instances=" + population + ", limit=" + limit +
                                    ", cleanup trigger=" + triggerLowerLimit);
                if (population >= triggerLowerLimit)
                {
                    // Launch a cleanup task to trim this down
                    EventLog.ReportInfo("Task data cleanup: cleanup threshold reached (" + population + " / " +
                                        triggerLowerLimit + "), launching cleanup task.");
                    RunCleanupTaskDataTask(ctd);
                }

                // Only a full pass pushes the next check 30 minutes out. The early returns and the
                // exception path leave it unchanged, so those cases are checked again on the next
                // OnProcess.
                m_nextCleanupTaskDataCheck = DateTime.UtcNow.AddMinutes(30.0);
            }
            catch (ThreadAbortException)
            {
                // A thread abort is rethrown; any other failure is logged and maintenance
                // continues.
                throw;
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Cleanup task data failed.", ex);
            }
        }

        /// <summary>
        /// Deletes old merge rows through the CtsPurgeMerges stored procedure. The gate is consumed
        /// before running, so a failed purge is also not retried until the next interval.
        /// </summary>
        private void PurgeMergeData()
        {
            if (!_purgeMergeDataCheck.IsReady(true))
            {
                return;
            }

            using (var mo = EventLog.MeasureOperation(EventLog.SEVERITY_VERBOSE,
                                                      "Purging merge data", LogCategory))
            {
                try
                {
                    // Reads TaskManagementMergesKeepDays with the other three values passed to
                    // Core.Settings.GetInt, and sends the result as @keepDays.
                    var hours = Core.Settings.GetInt("TaskManagementMergesKeepDays", 3, int.MaxValue/2, 30);
                    mo.AttachResult("keep days", hours);
                    var rows = DatabaseAbilities.ExecuteNonQuery(CommandType.StoredProcedure,
                                                                 "CtsPurgeMerges",
                                                                 "@keepDays", hours);
                    mo.AttachResult("deleted rows", rows);
                }
                catch (Exception ex)
                {
                    EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to purge merge data", ex);
                }
                finally
                {
                    // Records when the next purge is due, whether the purge succeeded or failed.
                    mo.AttachResult("next check", _purgeMergeDataCheck.EtaSpan);
                }
            }
        }

        /// <summary>
        /// Execute a manual task within the task server
        /// </summary>
        private void RunCleanupTaskDataTask(CleanupTaskDataTask ctd)
        {
            var helper = new TaskExecutionHelper { Task = ctd, TaskRunName = Resources.GetString("onDemandTaskCleanup") };
            m_lastCleanupTaskDataInstance = helper.RunTaskNow().TaskInstanceGuid;
        }

        #endregion

        /// <summary>
        /// Tells the database to restart this resource's task server requests, inside a
        /// deadlock-retrying transaction. A failure is only a warning, so the engine loop still
        /// goes on to wait for work.
        /// </summary>
        private void RestartTaskServerRequests()
        {
            using (CodeProfiler.StartProfiling(this, "RestartTaskServerRequests"))
            using (AdminDatabaseContext.GetTopContext())
            {
                try
                {
                    AdminDatabaseContext.PerformTransactedDeadlockRetry(ctx =>
                    {
                        var dal = DataAccessLayer<TaskManagementDal>.Instance;
                        dal.RestartTaskServerRequests(ResourceGuid.Guid);
                    }
                    , "Restarting task server requests", LogCategory);
                }
                catch (Exception ex)
                {
                    SellarixLog.ReportWarning(SellarixLog.ExceptionMessage("Failed to restart server requests.", ex));
                }
            }
        }

        /// <summary>
        /// Deletes all given request GUIDs in one data access call inside an admin database
        /// context.
        /// </summary>
        protected override void DeleteTaskInstanceRequests(List<Guid> taskInstanceGuids)
        {
            using (CodeProfiler.StartProfiling(this, "DeleteTaskInstanceRequests"))
            using (AdminDatabaseContext.GetTopContext())
            {
                DataAccessLayer<TaskManagementDal>.Instance.DeleteTaskInstanceRequests(taskInstanceGuids);
            }
        }

        [Obsolete("Will be removed in a future release. Please use method DeleteTaskInstanceRequests.")]
        protected override void DeleteTaskInstanceRequestsByGroups(List<List<TaskInstanceGuid>> groups)
        {
            foreach (var g in groups)
            {
                if (g != null && g.Count > 0)
                {
                    var guids = g.Glue(',');
                    if (string.IsNullOrEmpty(guids)) continue;

                    AdminDatabaseContext.PerformTransactedDeadlockRetry(ctx =>
                    {
                        var dal = DataAccessLayer<Brareza.TaskManagement.DAL.TaskInstance>.Instance;
                        return dal.DeleteServerTaskInstanceRequests(guids);
                    }
                    , "Deleting group of server task instance requests", LogCategory);
                }
            }
        }

        /// <summary>
        /// Reflects Core.PauseActivities directly, so the base engine sees pauses as soon as the
        /// setting changes.
        /// </summary>
        protected override bool PauseActivities
        {
            get
            {
                return Core.PauseActivities;
            }
        }

        #region Database work fetching

        /// <summary>
        /// Uses the configured MaxTaskInstanceRequests as the bound for the query.
        /// </summary>
        protected override List<TaskInstanceRequest> GetDatabaseWorkToDo()
        {
            int max = base.Configuration.MaxTaskInstanceRequests;
            return GetDatabaseWorkToDo(max);
        }

        /// <summary>
        /// Returns an empty list, not null, while activities are paused. Otherwise the bound is
        /// adjusted by the configuration, and pending server requests for this resource are read,
        /// up to that many.
        /// </summary>
        protected override List<TaskInstanceRequest> GetDatabaseWorkToDo(int maxRequests)
        {
            using (var cp = CodeProfiler.StartProfiling(LoggingSource, "GetInstanceRequests"))
            {
                if (Core.PauseActivities)
                {
                    if (EventLog.IsProfile && LogHelper.TaskExecution > 0)
                    {
                        EventLog.ReportProfile("Not getting Database work to do because activities are paused",
                                               LogCategory);
                    }
                    return new List<TaskInstanceRequest>();
                }

                maxRequests = base.Configuration.ApplyMaxTaskInstanceRequestQuery(maxRequests);

                if (cp != null)
                {
                    CodeProfiler.Attach(cp, "max", maxRequests);
                }

                var rows = DataAccessLayer<Brareza.TaskManagement.DAL.TaskInstance>.Instance.GetServerTaskInstanceRequests(
                    ResourceGuid.SafeGuid(), maxRequests
                );
                if (cp != null)
                {
                    CodeProfiler.AttachPositiveCount(cp, "rows", rows);
                }

                return rows;
            }
        }

        /// <summary>
        /// The server engine has no emergency queue, so the nested request class never returns an
        /// "emergency" entry.
        /// </summary>
        protected override List<TaskInstanceRequest> GetEmergencyDatabaseWorkToDo(int maxRequests)
        {
            return null;
        }

        /// <summary>
        /// Never throttles: the server engine always accepts more database work.
        /// </summary>
        protected override bool CanProcessMoreDatabaseWork()
        {
            return true;
        }

        /// <summary>
        /// Reports the full configured maximum as free slots, whatever work is already running.
        /// </summary>
        protected override bool CanProcessMoreDatabaseWork(out int freeSlots)
        {
            freeSlots = this.Configuration.MaxTaskInstanceRequests;
            return true;
        }

        #endregion


        #region ProcessTaskInstanceRequest

        #region ProcessTaskInstanceRequest

        /// <summary>
        /// Opens profiling, admin database and security contexts around the base processing; they
        /// are disposed in reverse order when it returns.
        /// </summary>
        public override void ProcessTaskInstanceRequest(TaskInstanceRequest request)
        {
            using (var cp = CodeProfiler.StartProfiling(this, ProfilingSubCategory(request, false)))
            using (var cd = AdminDatabaseContext.GetTopContext())
            using (var sc = SecurityContext.GetContext(false))
            {
                if (cp != null)
                {
                    CodeProfiler.Attach(cp, "taskInstanceGuid", request.TaskInstanceGuid);
                }

                base.ProcessTaskInstanceRequest(request);
            }
        }

        #endregion

        /// <summary>
        /// Kill requests run inside an admin database context. When profiling is on, the profile
        /// records the instance and the requested operation.
        /// </summary>
        protected override void ProcessTaskKillOperation(TaskInstanceRequest request, TaskEngineExecutionThread thread)
        {
            using (var cp = CodeProfiler.StartProfiling(this, "ExecuteTaskInstance.Kill"))
            using (AdminDatabaseContext.GetTopContext())
            {
                if (cp != null)
                {
                    CodeProfiler.AttachNotEmpty(cp, "instance", thread.Instance.NameGuid());
                    CodeProfiler.AttachFunctionParameter(cp, "reason", request.Operation);
                }
                base.ProcessTaskKillOperation(request, thread);
            }
        }

        protected override void ProcessTaskStopOperation(TaskInstanceRequest request, TaskEngineExecutionThread thread)
        {
            using (var cp = CodeProfiler.StartProfiling(this, "ExecuteTaskInstance.Stop"))
            using (AdminDatabaseContext.GetTopContext())
            {
                if (cp != null)
                {
                    CodeProfiler.AttachNotEmpty(cp, "instance", thread.Instance.NameGuid());
                    CodeProfiler.AttachFunctionParameter(cp, "reason", request.Operation);
                }
                base.ProcessTaskStopOperation(request, thread);
            }
        }

        /// <summary>
        /// Unlike kill and stop, no database context is opened here. The profiling category comes
        /// from the request, with the second argument set to true.
        /// </summary>
        protected override void ProcessTaskExecuteOperation(TaskInstanceRequest request, TaskEngineExecutionThread thread)
        {
            using (var cp = CodeProfiler.StartProfiling(this, ProfilingSubCategory(request, true)))
            {
                if (cp != null)
                {
                    CodeProfiler.AttachNotEmpty(cp, "instance", thread.Instance.NameGuid());
                    CodeProfiler.Attach(cp, "reason", request.Operation);
                }
                base.ProcessTaskExecuteOperation(request, thread);
            }
        }
        #endregion

        /// <summary>
        /// Finds the handler by the instance's task version. A version item that does not implement
        /// the handler interface makes the cast throw.
        /// </summary>
        protected override ITaskExecutionEngineInstanceHandler GetTaskHandler(IBaseTaskExecutionInstance instance)
        {
            return (ITaskExecutionEngineInstanceHandler)VersionItem.GetVersion(instance.TaskVersionGuid);
        }

        /// <summary>
        /// Null instance or result does nothing. Completion and parent wakeup run in separate try
        /// blocks, so a failed completion is logged and the parent is still woken up.
        /// </summary>
        protected override void RecordExecutionOperationResults(IBaseTaskExecutionInstance instance, ExecutionResult res)
        {
            if (instance == null || res == null)
            {
                return;
            }

            using (var cp = CodeProfiler.StartProfiling(this, "RecordExecutionOperationResults"))
            using (AdminDatabaseContext.GetTopContext())
            {
                // Complete the task.
                try
                {
                    // Removed from the wakeup map before completing, so a finished instance does
                    // not get a scheduled wakeup later.
                    RemoveTaskFromWakeupMap(instance.TaskInstanceGuid);
                    if (LogHelper.TaskExecution > 2)
                    {
                        if (EventLog.IsProfile)
                        {
                            EventLog.ReportProfile(
                                "(Record) operation: " + instance.NameInstanceGuid() + ", status=" + res.Status + ", result=" +
                                res.ReturnValue, LoggingSource);
                        }
                    }
                    ((IServerTaskExecutionInstance)instance).CompleteTask(res);
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Unable to complete " + instance.NameHandlerTypeAbstract() + " instance request for " + instance.NameInstanceGuid() + ", status=" + res.Status + ", result=" + res.ReturnValue, ex);
                }

                // Instance for this process was completed so cause a wakeup call on the task of which it is a child instance if it's a subinstance.
                try
                {
                    // Only sub-instances, those with a non-empty JobNodeGuid, wake their parent by
                    // queueing a DoTask request for the parent instance GUID.
                    if (instance.JobNodeGuid.IsNotEmpty())
                    {
                        if (LogHelper.TaskExecution > 1)
                        {
                            if (EventLog.IsProfile)
                            {
                                EventLog.ReportProfile(
                                    "(Wakeup) forwarding wakeup from " + instance.NameHandlerTypeAbstract() + " instance to parent: " + instance.ParentTaskInstanceGuid, LoggingSource);
                            }
                        }

                        AddTaskInstanceRequest(
                            new TaskInstanceRequest(new TaskInstanceGuid(instance.ParentTaskInstanceGuid),
                                                    TaskInstanceOperation.DoTask));
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Unable to add wakeup for parent instance " + instance.ParentTaskInstanceGuid,
                                             ex);
                }
            }
        }

        /// <summary>
        /// The base records the wakeup first; then the instance's current state is saved in a
        /// deadlock-retrying transaction.
        /// </summary>
        protected override void RecordTaskWakeup(IBaseTaskExecutionInstance instance, DateTime nextWakeup)
        {
            using (var cp = CodeProfiler.StartProfiling(this, "RecordTaskWakeup"))
            using (AdminDatabaseContext.GetTopContext())
            {
                base.RecordTaskWakeup(instance, nextWakeup);

                var serverInstance = instance as IServerTaskExecutionInstance;
                // The type check comes after base.RecordTaskWakeup, so when it throws the base has
                // already recorded the wakeup, but nothing has been saved to the database.
                if (serverInstance == null)
                {
                    throw new ArgumentException(
                        "Unable to cast to the interface IServerTaskExecutionInstance.", "instance");
                }

                AdminDatabaseContext.PerformTransactedDeadlockRetry(ctx =>
                {
                    serverInstance.CurrentState.Update(ctx as DatabaseContext);
                }
                , "Recording task instance wakeup", LogCategory);
            }
        }

        /// <summary>
        /// Every request handled by this engine runs on a ServerTaskExecutionThread.
        /// </summary>
        protected override TaskEngineExecutionThread CreateExecutionThread(ITaskExecutionEngineInstanceHandler handler,
                                                                           IBaseTaskExecutionInstance instance,
                                                                           TaskInstanceRequest request)
        {
            return new ServerTaskExecutionThread(instance, handler, this, request);
        }

        /// <summary>
        /// Cached entries are released after the configured number of seconds; for example,
        /// CacheReleaseSec = 300 gives five minutes.
        /// </summary>
        protected override BaseTaskInstanceCache CreateInstanceCache()
        {
            return new ServerTaskInstanceCache
            {
                EntryRelease = TimeSpan.FromSeconds(Configuration.CacheReleaseSec)
            };
        }

        /// <summary>
        /// Returns the base result unchanged and adds a profile message only when caching logging
        /// is above 1.
        /// </summary>
        internal override bool Touch(TaskInstanceGuid taskInstanceGuid)
        {
            var ret = base.Touch(taskInstanceGuid);
            if (LogHelper.Caching > 1 && SellarixLog.IsProfile)
            {
                SellarixLog.ReportProfileWithSource(LoggingSource, "(Touch) cache touched for task instance: " + taskInstanceGuid);
            }
            return ret;
        }

        /// <summary>
        /// Once the base engine has started, the database merge catch-up applies stored merges
        /// before work is processed.
        /// </summary>
        protected override void OnTaskExecutionEngineStart()
        {
            // Some profiling for this portion of it
            using (CodeProfiler.SuppressFlow())
            using (CodeProfiler.StartProfiling(this, "TaskExecutionEngineStart"))
            {
                base.OnTaskExecutionEngineStart();

                // Merge the database
                MergeDatabase();
            }
        }

        #region Better controll of message loop

        /// <summary>
        /// Builds the thread pool inside suppressed profiler flow, with its own profiling scope.
        /// </summary>
        protected override TaskExecutionEngineThreadPool CreateThreadPool()
        {
            // Don't touch the logical context for execution engine init
            using (CodeProfiler.SuppressFlow())
            using (CodeProfiler.StartProfiling(this, "CreateThreadPool"))
            {
                return base.CreateThreadPool();
            }
        }

        /// <summary>
        /// Runs the base queueing inside CodeProfiler.SuppressFlow, as CreateThreadPool and
        /// EnqueueTaskExecuteOperation also do.
        /// </summary>
        protected override void AddWorkToDoListInternal(List<TaskInstanceRequest> work)
        {
            using (CodeProfiler.SuppressFlow())
            {
                base.AddWorkToDoListInternal(work);
            }
        }

        /// <summary>
        /// Wraps the base enqueue in the same profiler flow suppression used for queueing work.
        /// </summary>
        protected internal override void EnqueueTaskExecuteOperation(TaskInstanceRequest request, TaskEngineExecutionThread thread)
        {
            using (CodeProfiler.SuppressFlow())
            {
                base.EnqueueTaskExecuteOperation(request, thread);
            }
        }

        #endregion
    }
}
