/*
 * Runs a server task instance on the base engine thread, adding profiling, a security context and
 * liveness touches with the server task manager. ExecuteTaskHandler wraps base execution in a
 * profiler scope tagged with handler, version, instance and request operation, opens a security
 * context and touches the instance before handing control to the base class. OnTaskStarted runs
 * the base handler, then logs a fresh start (raising a started message and marking the instance
 * running) or a resume, and touches the instance again. OnStop sets security context data before
 * the base stop logic.
 */
namespace Brareza.TaskManagement.ServerTasks
{
    using System;
    using Brareza.NS.ContextManagement;
    using Brareza.NS.ItemManagement;
    using Brareza.NS.Security;
    using Brareza.TaskManagement.Common;
    using Brareza.TaskManagement.Common.Data;
    using Brareza.TaskManagement.Common.Execution.Engine;
    using Brareza.TaskManagement.Message;
    using Brareza.TaskManagement.UI;

    public class ServerTaskExecutionThread : TaskEngineExecutionThread, ITsResourceMergeHandler
    {
        public ServerTaskExecutionThread(IBaseTaskExecutionInstance instance, ITaskExecutionEngineInstanceHandler handler, ITaskExecutionEngine engine, TaskInstanceRequest request) : base(instance, handler, engine, request)
        {
        }

        protected override void ExecuteTaskHandler()
        {
            using (Brareza.Profiling.CodeProfiling.CodeProfiler prof = Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling(this.LoggingSource, "Execute"))
            {
                // The profiler can be null, so tags are attached only when one was returned.
                if (prof != null)
                {
                    Brareza.Profiling.CodeProfiling.CodeProfiler.AttachItemGuid(prof, Handler.Guid());
                    Brareza.Profiling.CodeProfiling.CodeProfiler.AttachNotEmpty(prof, "version", Handler.VersionGuid());
                    Brareza.Profiling.CodeProfiling.CodeProfiler.AttachNotEmpty(prof, "instance", Instance.NameInstanceGuid());

                    // The request may be null, in which case no reason tag is attached.
                    if (m_request != null)
                    {
                        Brareza.Profiling.CodeProfiling.CodeProfiler.Attach(prof, "reason", m_request.Operation);
                    }
                }

                using (SecurityContext scope = SecurityContext.GetContext(true))
                {
                    // Let's touch first to make sure it's not removed while starting.
                    ServerTaskManager.Instance.Touch(Instance.TaskInstanceGuid);
                    base.ExecuteTaskHandler();
                }
            }
        }

        protected override void OnStop()
        {
            SecurityContextManager.SetContextData();
            base.OnStop();
        }

        /// <summary>
        /// Returns DateTime.MinValue when the instance is not a server instance; used only in the
        /// resume log line.
        /// </summary>
        private DateTime InstanceStartTime()
        {
            IServerTaskExecutionInstance serverInstance = this.Instance as IServerTaskExecutionInstance;
            return serverInstance == null ? DateTime.MinValue : serverInstance.StartTime;
        }

        protected override void OnTaskStarted()
        {
            using (var prof = Brareza.Profiling.CodeProfiling.CodeProfiler.StartProfiling(this.LoggingSource, "OnTaskStarted"))
            {
                using (AdminDatabaseContext context = AdminDatabaseContext.GetTopContext())
                {
                    // Call base handler to have any base class behavior
                    try
                    {
                        base.OnTaskStarted();
                    }
                    catch (Exception ex)
                    {
                        // In general not critical

                        if (Brareza.Diagnostics.Logging.EventLog.IsProfile)
                        {
                            // Base handler failures are reported only when profile logging is
                            // enabled and are otherwise swallowed, so startup carries on.
                            Brareza.Diagnostics.Logging.EventLog.ReportException(Brareza.Diagnostics.Logging.EventLog.SEVERITY_PROFILE, "Failed to call base handler of OnTaskStarted()", this.LoggingSource, ex);
                        }
                    }

                    // Raise started message after we start successfully
                    try
                    {
                        // Only a Start operation counts as a fresh start; any other operation is
                        // logged as a resume and raises no started message.
                        if (base.Request.Operation == TaskInstanceOperation.Start)
                        {
                            TaskSchedule schedule;
                            // The schedule suffix is added only when IsExecutedOnSchedule
                            // succeeds; otherwise the null operand concatenates as an empty
                            // string.
                            Brareza.Diagnostics.Logging.EventLog.ReportInfo("Starting " + this.Instance.NameHandlerTypeAbstract() + " instance " + Instance.NameInstanceGuid() + " from " + Handler.NameGuidVersion() + (IsExecutedOnSchedule(this.Handler, this.Instance, out schedule) ? " on schedule " + schedule.NameGuid() : null), this.LoggingSource);
                            // The message is raised before the instance is marked running; if the
                            // instance is not an IServerTaskExecutionInstance the cast on the next
                            // line throws and the catch below logs it.
                            TaskStartedMessage.RaiseMessage(Handler.TaskTypeItem(), this.Instance.TaskInstanceGuid);
                            ((IServerTaskExecutionInstance)Instance).MarkAsRunning(true);
                        }
                        else
                        {
                            Brareza.Diagnostics.Logging.EventLog.ReportInfo("Resuming " + this.Instance.NameHandlerTypeAbstract() + " instance " + Instance.NameInstanceGuid() + ", " + InstanceStartTime(), this.LoggingSource);
                        }

                        // Reached in both branches, but skipped if logging, raising the message or
                        // marking the instance running throws.
                        ServerTaskManager.Instance.Touch(Instance.TaskInstanceGuid);
                    }
                    catch (Exception ex)
                    {
                        Brareza.Diagnostics.Logging.EventLog.ReportException("Error raising started message for " + this.Instance.NameHandlerTypeAbstract() + " instance " + this.Instance.NameGuid(), this.LoggingSource, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the input parameters hold the scheduler parameter as a boxed Guid
        /// that resolves to a TaskSchedule item; schedule is null on every false path.
        /// </summary>
        private static bool IsExecutedOnSchedule(ITaskExecutionEngineInstanceHandler handler, IBaseTaskExecutionInstance instance, out TaskSchedule schedule)
        {
            // Defaults
            schedule = null;

            // Nothing to check
            if (handler == null || instance == null || instance.InputParameterValues == null)
            {
                return false;
            }

            // Try to get the scheduler parameter
            object val;
            // A missing parameter means the run was not scheduled and returns false without
            // logging.
            if (!instance.InputParameterValues.TryGetValue(InputParamConstants.TaskSchedulerParameterName, out val))
            {
                return false;
            }

            // Verify value
            if (val == null || val.GetType() != typeof(Guid) || !Item.TryGetItem((Guid)val, out schedule))
            {
                // The exact-type check rejects a Guid stored as a string, and a Guid with no
                // matching item also lands here; both are logged verbosely only under trace.
                if (Brareza.Diagnostics.Logging.EventLog.IsTrace)
                {
                    Brareza.Diagnostics.Logging.EventLog.ReportVerbose("Unable to get schedule item for the " + instance.NameHandlerTypeAbstract() + " instance:" + instance.NameInstanceGuid() + " from " + handler.NameGuidVersion(), "ServerTaskExecutionThread");
                }

                return false;
            }

            // We're done here
            return true;
        }
    }
}
