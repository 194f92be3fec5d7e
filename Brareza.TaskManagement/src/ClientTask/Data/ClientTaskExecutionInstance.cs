/*
 * Models one execution of a client task, in one of two roles chosen by the m_instanceType string.
 * A parent instance fans out to one child per assigned computer. A "Client" instance stands for a
 * single resource. When a parent's input parameters are saved, each assigned resource GUID is
 * checked against the target-device cache and written as one row of a DataTable shaped like a temp
 * table: local, remote, failing with serialized exception parameters, or unknown. The table is
 * bulk-loaded, and a stored procedure creates the child instances from it. Stop, kill, delete,
 * create and complete each branch on the role. Display properties derive icon, progress text and
 * drilldown URL from status, last event and child counts.
 */
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Data;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Text;
using Brareza.NS;
using Brareza.NS.AgentManagement;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Replication;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.StandardItems.SiteServer;
using Brareza.NS.Utilities;
using Brareza.Profiling;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;
using Brareza.TaskManagement.ClientTask.AgentWeb;
using Brareza.TaskManagement.ClientTask.Jobs;
using Brareza.TaskManagement.ClientTask.SiteServer;
using Brareza.TaskManagement.ClientTask.UI.TaskControls;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Platforms;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.ServerTasks;
using Microsoft.Web.Administration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Text;
using AgentTrustState = Brareza.NS.AgentManagement.AgentDataProtection.AgentTrustState;
using TextParsing = Brareza.Diagnostics.Utility.TextParsing;

namespace Brareza.TaskManagement.ClientTask.Data
{
    /// <summary>
    /// Sets Type.GUID for this class to a fixed value instead of one generated from the type.
    /// </summary>
    [Guid("b0b23609-3722-4251-9abe-638e920a80a5")]
    public class ClientTaskExecutionInstance : ServerTaskExecutionInstance, IClientTaskExecutionInstanceV2, IClientTaskExecutionInstance, IServerTaskExecutionInstanceV2, IServerTaskExecutionInstance, ITaskExecutionInstanceV2, ITaskExecutionInstance, IBaseTaskExecutionInstance
    {
        /// <summary>
        /// Category string passed to every profiler and event-log call in this class, including the
        /// static helpers.
        /// </summary>
        private const string LogCategory = "ClientTaskExecutionInstance";

        /// <summary>
        /// Ordinal, case-sensitive comparison with "Client". Any other value, including null or
        /// "client", makes the instance a parent, and that choice drives the branches in Create,
        /// Delete, Stop, the request inserts and OnComplete.
        /// </summary>
        public virtual bool IsClientTaskInstance
        {
            get { return String.CompareOrdinal(m_instanceType, "Client") == 0; }
        }

        public override string StatusIcon
        {
            get
            {
                // Picks the icon path from the in-memory status field and the cached child
                // counters.
                switch (m_instanceStatus)
                {
                    case TaskInstanceStatus.Failed:
                        return "/Brareza/TaskManagement/images/task-failure.gif";
                    case TaskInstanceStatus.Completed:
                        // A completed parent with failed children shows a warning while failures
                        // do not exceed successes, and a failure icon otherwise. For example, 3
                        // failed and 5 succeeded gives the warning; 6 failed and 5 succeeded gives
                        // failure. Client instances skip this check and always show success when
                        // completed.
                        if (m_childInstancesFailed > 0 && !IsClientTaskInstance)
                        {
                            if (m_childInstancesFailed <= m_childInstancesSucceeded)
                                return "/Brareza/TaskManagement/images/task-warning.gif";
                            // Fail on less success
                            return "/Brareza/TaskManagement/images/task-failure.gif";
                        }
                        return "/Brareza/TaskManagement/images/task-success.gif";
                    // Both replication states share the same hierarchy icon.
                    case TaskInstanceStatus.Replicating:
                        return "/Brareza/TaskManagement/images/hierarchymanagement20.gif";
                    case TaskInstanceStatus.Replicated:
                        return "/Brareza/TaskManagement/images/hierarchymanagement20.gif";
                    // Stopped instances use whatever icon the base class chooses.
                    case TaskInstanceStatus.Stopped:
                        return base.StatusIcon;
                    default:
                        // Any status not listed above, such as Pending or Running, falls here; the
                        // child total alone separates pending from running.
                        if (ChildInstancesTotal == 0) //no children? it's a client task instance
                            return "/Brareza/TaskManagement/images/task-pending.gif";
                        return "/Brareza/TaskManagement/images/task-running.gif";
                }
            }
        }

        [Obsolete("Obsoleted in 8.0. Will be removed in a future release. Use simple check - InstanceStatus == TaskInstanceStatus.Replicated.")]
        public virtual bool IsHierarchyReplicatedInstance
        {
            get { return InstanceStatus == TaskInstanceStatus.Replicated; }
        }

        /// <summary>
        /// Parents with children report a percentage text over their children. A child instance
        /// that is not pending uses the base text. A pending child maps its last event type,
        /// case-insensitively, to a localized wait or processing message.
        /// </summary>
        public override string Progress
        {
            get
            {
                int totalChildren = ChildInstancesTotal;
                if (totalChildren > 0)
                    return this.GetChildInstancesStatusInPercentsText(true, true, true);
                if (m_instanceStatus != TaskInstanceStatus.Pending)
                    return base.Progress;
                //intermediate status check
                if (String.Compare(m_lastEventType, "ClientTaskWaitingForMaintenanceWindowEvent", StringComparison.OrdinalIgnoreCase) == 0)
                    return Resources.GetString("waitingForWindow");
                // The sent event and the status-received event both map to the same
                // "agentProcessing" text; any other or null event type falls through to
                // "waitingForAgent".
                if (String.Compare(m_lastEventType, "ClientTaskSentIntermediateEvent", StringComparison.OrdinalIgnoreCase) == 0)
                    return Resources.GetString("agentProcessing");
                if (String.Compare(m_lastEventType, "ClientTaskStatusReceivedIntermediateEvent", StringComparison.OrdinalIgnoreCase) == 0)
                    return Resources.GetString("agentProcessing");
                return Resources.GetString("waitingForAgent");
            }
        }

        /// <summary>
        /// Client instances link to TaskInstanceView and parents to ChildTaskInstanceView. A client
        /// instance links to another server only when it records a non-empty source GUID that
        /// differs from this server's owner and a source web URL that differs case-insensitively
        /// from this server's base URL.
        /// </summary>
        public override string StatusDrilldownUrl
        {
            get
            {
                if (IsClientTaskInstance)
                {
                    if ((Guid.Empty != SourceNS) &&
                        (SourceNS != Server.OwnerNSGuid) &&
                        (!String.IsNullOrEmpty(SourceNSWeb)) &&
                        (String.Compare(Server.BaseUrl, SourceNSWeb, StringComparison.OrdinalIgnoreCase) != 0))
                    {
                        int idx = SourceNSWeb.IndexOf("://", StringComparison.Ordinal);
                        if (-1 == idx)
                            throw new Exception(String.Format("Unable to parse source NS url: {0}", SourceNSWeb));
                        idx = SourceNSWeb.IndexOf('/', idx + 3); //the slash at the end of the server part.
                        if (-1 == idx)
                            throw new Exception(String.Format("Unable find server name parsing source NS url: {0}", SourceNSWeb));
                        string baseUrl = SourceNSWeb.Substring(0, idx);
                        return String.Format("{0}/Brareza/TaskManagement/TaskInstanceView.aspx?TaskInstanceGuid={1}&TaskVersionGuid={2}",
                            baseUrl, TaskInstanceGuid, TaskVersionGuid);
                    }
                    // Relative link, resolved against the current server.
                    return String.Format("/Brareza/TaskManagement/TaskInstanceView.aspx?TaskInstanceGuid={0}&TaskVersionGuid={1}",
                        TaskInstanceGuid, TaskVersionGuid);
                }
                // Parents use the child-instance view page, which lists the per-computer
                // instances.
                return String.Format("/Brareza/TaskManagement/ChildTaskInstanceView.aspx?TaskInstanceGuid={0}&TaskVersionGuid={1}",
                    TaskInstanceGuid, TaskVersionGuid);
            }
        }

        public override TaskInstanceDetailControlClassGuid TaskInstanceStatusDetailControl
        {
            // The detail control is identified by the Type.GUID of BasicClientTaskStatusControl,
            // not by a type reference.
            get { return new TaskInstanceDetailControlClassGuid(typeof (BasicClientTaskStatusControl).GUID); }
        }

        public ClientTaskExecutionInstance()
        {
        }

        /// <summary>
        /// Checks delete permission on the task version before any database work, so an
        /// unauthorized call throws without deleting anything. The result adds the count returned
        /// by tmDeleteTaskInstanceTree to the value from OnTaskInstanceDeleted, which is always 0
        /// in this class.
        /// </summary>
        public override int Delete(DatabaseContext ctx)
        {
            int result;
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "DeleteTaskInstanceTree"))
            {
                IBaseTask versionItem = (IBaseTask)VersionItem.GetVersion(TaskVersionGuid);
                if (!versionItem.UserCanDelete)
                    throw new BrireRenSecurityException(
                        "The user doesn't have permission to delete this instance.");
                result = 0;
                using (SqlCommand cmd = (SqlCommand) ctx.CreateCommand())
                {
                    result += DbHelper.ExecuteStoredProcNonQuery(cmd,
                        "tmDeleteTaskInstanceTree",
                        "@TaskInstanceGuid", SqlDbType.UniqueIdentifier, TaskInstanceGuid.SafeGuid()
                        );
                }
                result += OnTaskInstanceDeleted(ctx);
            }
            return result;
        }

        /// <summary>
        /// Only deleting a parent instance refreshes the task servers. Returning 0 leaves Delete's
        /// total as the stored procedure count.
        /// </summary>
        protected override int OnTaskInstanceDeleted(DatabaseContext ctx)
        {
            if (!IsClientTaskInstance)
            {
                BaseClientTask.RefreshTaskServers();
            }
            return 0;
        }

        /// <summary>
        /// Stops children in two passes, not-started ones first and then started ones, and returns
        /// how many were stopped. ChildInstancesTotal is read before either pass. For example,
        /// total 10, notStarted 4 and started 5 gives notStopped 1: totalNotStopped grows by 1 and
        /// the method returns 9.
        /// </summary>
        public override int StopChildren(DatabaseContext ctx, ref int totalNotStopped)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "StopChildren"))
            {
                int total = ChildInstancesTotal;
                if (profiler != null)
                {
                    CodeProfiler.AttachNotEmpty(profiler, "instance", this.NameInstanceVersionGuid());
                    CodeProfiler.Attach(profiler, "status", InstanceStatus);
                    CodeProfiler.AttachFunctionParameter(profiler, "total", total);
                }
                // The one-entry collection exists only to get the serialized type/value pair of
                // the "stopped" exception name. The data layer stores that pair with every
                // not-started child it stops.
                ParameterValueCollection outputParams = new ParameterValueCollection
                {
                    {
                        OutputPropertyConstants.ExceptionType,
                        this.GetExceptionName(BaseTaskExecutionInstanceExtensions.KnownExceptionType.Stopped)
                        }
                };
                SerializedParameterCollection outputParamsSer = outputParams.ToSerializedParameterCollection();
                ParamInfo excParam = outputParamsSer[OutputPropertyConstants.ExceptionType];
                //first, stop all not started children
                int notStarted;
                using (CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "StopChildrenNotStarted"))
                {
                    // Local time, not UTC, is passed as the stop time.
                    notStarted = DataAccessLayer<TaskManagementDal>.Instance.StopTaskInstanceChildrenNotStarted(
                        TaskInstanceGuid.SafeGuid(), excParam.ParamType, excParam.ParamValue, DateTime.Now);
                }
                //then, stop all "started" children
                int started;
                using (CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "StopChildrenStarted"))
                {
                    // The server-type flag is reloaded from the task version on each call through
                    // IsServerTypeTask.
                    started = DataAccessLayer<TaskManagementDal>.Instance.StopTaskInstanceChildrenStarted(
                        TaskInstanceGuid.SafeGuid(), IsServerTypeTask());
                }
                if (profiler != null)
                {
                    CodeProfiler.AttachFunctionParameter(profiler, "started", started);
                    CodeProfiler.AttachFunctionParameter(profiler, "notstarted", notStarted);
                }
                //the input value total assumes that all children will be stopped. for the extra check let's use total minus not started and not stopped.
                int notStopped = total - (started + notStarted);
                // The counter is shared through ref across calls, so a caller can sum it over
                // several parents. It goes negative when the two passes report more rows than the
                // total read at the start.
                totalNotStopped += notStopped;
                // The summary line is written only at medium verbosity, and totalNotStopped
                // already includes this call.
                if (ServerTaskVerboseLevel.Medium)
                    EventLog.ReportProfile(
                        "Stopping task instance " + this.NameInstanceVersionGuid()
                        + " children: total=" + total + ", started=" + started
                        + ", not started=" + notStarted
                        + ", not stopped=" + notStopped
                        + ", total not stopped=" + totalNotStopped,
                        LogCategory);
                return started + notStarted;
            }
        }

        /// <summary>
        /// Called when a task is killed. This is where we kill any instances the task started.
        /// </summary>
        protected override int OnKillChildInstances(DatabaseContext ctx,
            ExecutionResult result, ref int nNotKilled)
        {
            // Mirrors StopChildren with kill calls. Children are counted before the kill, then
            // not-started and started children are killed, and the shortfall against the count
            // goes into nNotKilled. The exception type stored on not-started children comes from
            // the result's output properties when present, and from the Killed name otherwise.
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "OnKillChildInstances"))
            {
                //some instances may be created and not yet started.
                //we need to kill both these, and the ones already started.
                int m_count = ChildInstancesTotal;
                if (profiler != null)
                {
                    CodeProfiler.AttachNotEmpty(profiler, "instance", this.NameInstanceVersionGuid());
                    CodeProfiler.Attach(profiler, "status", InstanceStatus);
                    CodeProfiler.AttachFunctionParameter(profiler, "total", m_count);
                }
                string exceptionType;
                // A caller-supplied exception type wins over the default Killed name, so the
                // killed children record the caller's reason.
                if (result.OutputProperties.TryGetValue(OutputPropertyConstants.ExceptionType, out object exceptionTypeObj))
                    exceptionType = exceptionTypeObj.ToString();
                else
                    exceptionType = this.GetExceptionName(BaseTaskExecutionInstanceExtensions.KnownExceptionType.Killed);

                ParameterValueCollection outputParams = new ParameterValueCollection
                {
                    {
                        OutputPropertyConstants.ExceptionType,
                        exceptionType
                    }
                };
                // Serialized only to obtain the type/value pair the data layer stores with each
                // not-started child.
                SerializedParameterCollection outputParamsSer = outputParams.ToSerializedParameterCollection();
                ParamInfo excParam = outputParamsSer[OutputPropertyConstants.ExceptionType];
                //first, kill all not started children
                int notStarted;
                using (CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "KillChildrenNotStarted"))
                {
                    notStarted = DataAccessLayer<TaskManagementDal>.Instance.KillTaskInstanceChildrenNotStarted(
                        TaskInstanceGuid.SafeGuid(), excParam.ParamType, excParam.ParamValue, DateTime.Now);
                }
                //then, kill all "started" children
                int started;
                using (CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "KillChildrenStarted"))
                {
                    started = DataAccessLayer<TaskManagementDal>.Instance.KillTaskInstanceChildrenStarted(
                        TaskInstanceGuid.SafeGuid(), IsServerTypeTask());
                }
                if (profiler != null)
                {
                    CodeProfiler.AttachFunctionParameter(profiler, "started", started);
                    CodeProfiler.AttachFunctionParameter(profiler, "notstarted", notStarted);
                }
                //the input value m_count assumes that all children will be killed. for the extra check let's use m_count minus not started and not killed.
                int notKilled = m_count - (started + notStarted);
                // Same arithmetic as StopChildren. For example, 8 counted, 3 not started and 4
                // started adds 1 to nNotKilled, and the method returns 7.
                nNotKilled += notKilled;
                if (ServerTaskVerboseLevel.Medium)
                    EventLog.ReportProfile(
                        "Killing task instance " + this.NameInstanceVersionGuid()
                        + " children: total=" + m_count + ", started=" + started
                        + ", not started=" + notStarted
                        + ", not killed=" + notKilled
                        + ", total not killed=" + nNotKilled,
                        LogCategory);
                // Returns the number of children the two kill calls reported.
                return started + notStarted;
            }
        }

        /// <summary>
        /// Builds the text used in the platform-switch message. Any and Automation have their own
        /// labels; every other platform type reads as "production". Names follow in parentheses
        /// with no space before them. For example, Automation with names A and B gives
        /// "&lt;automation text&gt;(A, B)". Null or empty names give the label alone.
        /// </summary>
        protected virtual string ConvertPlatformToLocalizedText(PlatformInformation pi)
        {
            string head;
            switch (pi.PlatformType)
            {
                case PlatformType.Any:
                    head = ResMgr.GetString("any");
                    break;
                case PlatformType.Automation:
                    head = ResMgr.GetString("automation");
                    break;
                default:
                    head = ResMgr.GetString("production");
                    break;
            }
            if (pi.PlatformNames == null
                || pi.PlatformNames.Count == 0)
                return head;
            return head + "(" + TextParsing.Combine(pi.PlatformNames, ", ") + ")";
        }

        /// <summary>
        /// Maps exception type names to localized messages. The switch is case-sensitive, and any
        /// name not listed goes to the base class. The names written into child rows by
        /// PrepareAssignedResources are among the cases here.
        /// </summary>
        protected override string GetExceptionMessage(string exceptionType, string exceptionText,
            ParameterValueCollection outputProperties)
        {
            switch (exceptionType)
            {
                case "ClientTaskTimedOutException":
                    return ResMgr.GetString("clientTaskTimedOutException");
                case "ClientTaskExecutionException":
                    return ResMgr.GetString("taskExecutionException");
                case "TimedOutWaitingForServerException":
                    return ResMgr.GetString("timedOutWaitingForServerException");
                case "TaskKilledException":
                    return ResMgr.GetString("taskKilledException");
                case "JobKilledException":
                    return ResMgr.GetString("jobKilledException");
                case "TaskKilledByTimeoutException":
                    return ResMgr.GetString("taskKilledByTimeoutException");
                case "JobKilledByTimeoutException":
                    return ResMgr.GetString("jobKilledByTimeoutException");
                case "CreateHandlerException":
                    return ResMgr.GetString("createHandlerException");
                case "AgentTrustStateLegacyException":
                    return ResMgr.GetString("notAllowedLegacy");
                case "AgentTrustStateRevokedException":
                    return ResMgr.GetString("notAllowed");
                case "TaskIsNotReplicable":
                    return ResMgr.GetString("taskIsNotReplicable");
                case "CTPlatformSwitchException":
                    // The detailed message needs both platform entries present and both of type
                    // PlatformInformation. Otherwise the plain platformSwitchException text is
                    // returned.
                    if (outputProperties.ContainsKey(OutputPropertyConstants.CurrentPlatform)
                        && outputProperties.ContainsKey(OutputPropertyConstants.RequiredPlatform)
                        && outputProperties[OutputPropertyConstants.CurrentPlatform] is PlatformInformation
                        && outputProperties[OutputPropertyConstants.RequiredPlatform] is PlatformInformation)
                    {
                        // If the format resource lookup returns null, the built-in English format
                        // string is used instead.
                        return String.Format(ResMgr.GetString("platformSwitchExceptionFormat") ?? "This task requires a platform in which the computer cannot run.  Current platform: {0}.  Required platform: {1}.",
                            ConvertPlatformToLocalizedText((PlatformInformation) outputProperties[OutputPropertyConstants.CurrentPlatform]),
                            ConvertPlatformToLocalizedText((PlatformInformation) outputProperties[OutputPropertyConstants.RequiredPlatform]));
                    }
                    return ResMgr.GetString("platformSwitchException");
                default:
                    return base.GetExceptionMessage(exceptionType, exceptionText, outputProperties);
            }
        }
        /// <summary>
        /// The start time is stamped with local time before the base creation logic runs.
        /// </summary>
        protected override void OnCreate()
        {
            using (CodeProfiler.StartProfiling(LogCategory, "OnCreate"))
            {
                m_startTime = DateTime.Now;
                base.OnCreate();
            }
        }

        protected virtual ParameterValueCollection FilterInputParameters(ParameterValueCollection inputValues)
        {
            ParameterValueCollection result = new ParameterValueCollection();
            foreach (var name in inputValues.Keys)
            {
                if ((String.Compare(name, InputParamConstants.ResourcesParameterName, StringComparison.OrdinalIgnoreCase) == 0)
                    || (String.Compare(name, "@ResourcesExpanded", StringComparison.OrdinalIgnoreCase) == 0))
                {
                    continue;
                }
                result.Add(name, inputValues[name]);
            }
            return result;
        }
        /// <summary>
        /// Base creation runs first. Only parent instances then refresh the task servers.
        /// </summary>
        public override void Create()
        {
            using (CodeProfiler.StartProfiling(LogCategory, "Create"))
            {
                base.Create();
                if (!IsClientTaskInstance)
                {
                    BaseClientTask.RefreshTaskServers();
                }
            }
        }

        /// <summary>
        /// Order matters. The database copy of the target-device cache is brought up to date first,
        /// so the classification that follows reads current devices. Then resources are resolved
        /// and child rows created, and finally the remaining parameters are saved without the
        /// resource entries.
        /// </summary>
        protected override void SaveInputParameters(DatabaseContext ctx, ParameterValueCollection inputParams)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "SaveInputParameters"))
            {
                TaskTargetDeviceCache.EnsureDatabaseCacheIsUpToDate();
                Brareza.Common.GuidCollection m_resources = inputParams.ResolveResourcesParameter(false);
                using (SqlCommand cmd = (SqlCommand) ctx.CreateCommand())
                {
                    // This call also creates the child instances and sets the not-started child
                    // count.
                    InsertAssignedResources(cmd, TaskInstanceGuid, m_resources);
                }
                base.SaveInputParameters(ctx, FilterInputParameters(inputParams));
            }
        }

        /// <summary>
        /// Called when we need to load the input parameters. Loads the AssignedResources parameter
        /// and calls the next method.
        /// </summary>
        protected override void LoadInputParameterValues()
        {
            base.LoadInputParameterValues();
            // A resources entry that is already loaded is logged as a warning and then
            // overwritten, not kept.
            if (m_inputParameterValues.ContainsKey(InputParamConstants.ResourcesParameterName))
            {
                EventLog.ReportWarning("The input parameter @AssignedResources have been already loaded for "+
                    this.NameHandlerTypeAbstract()+" instance "+this.NameInstanceGuid()+". Reloading it ...", LogCategory
                );
            }
            // Reads the assigned resources for this instance from the database instead of from the
            // saved parameters, which FilterInputParameters stripped.
            Brareza.Common.GuidCollection gc = DatabaseAbilities.ExecuteGuidCollection(
                "execute CtsSelectAssignedResources @TaskInstanceGuid",
                5,
                "@TaskInstanceGuid", m_taskInstanceGuid.SafeGuid()
                );
            // The merged resolution of the GUID collection replaces any existing entry.
            m_inputParameterValues[InputParamConstants.ResourcesParameterName] = gc.ResolveMerged();
        }
        /// <summary>
        /// Classifies the resources, bulk-loads the resulting rows to start the child executions,
        /// and then primes the cached counters. Every assigned resource yields exactly one row,
        /// including failing and unknown ones, so the not-started count equals the assigned count.
        /// Marking the counts as loaded means they are not reloaded from the database.
        /// </summary>
        protected virtual void InsertAssignedResources(SqlCommand cmd,
            TaskInstanceGuid taskInstanceGuid,
            IList<System.Guid> assignedResources)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(this, "InsertAssignedResources"))
            {
                if (profiler != null)
                {
                    CodeProfiler.AttachCountOf(profiler, "assignedResources", assignedResources);
                }
                bool isServerTypeTask;
                DataTable dt;
                PrepareAssignedResources(TaskVersionGuid, assignedResources,
                    out isServerTypeTask, out dt, this);
                BulkLoadAssignedResources(dt, taskInstanceGuid, isServerTypeTask);
                m_childInstancesNotStarted = assignedResources.Count;
                m_bChildInstanceCountsLoaded = true;
            }
        }

        /// <summary>
        /// Fills dt with one row per assigned resource and returns the resources that stayed
        /// unknown after a second cache lookup, or null when the first pass finds every resource.
        /// It also reports whether the task is server-type. The instance passed in is used only for
        /// log text, so the method can be called statically.
        /// </summary>
        internal static IList<System.Guid> PrepareAssignedResources(TaskVersionGuid taskVersionGuid, ICollection<Guid> assignedResources,
            out bool isServerTypeTask, out DataTable dt, IClientTaskExecutionInstanceV2 me)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "PrepareAssignedResources"))
            {
                // Column order must match the positional values in every dt.Rows.Add call and the
                // create statement in BulkLoadAssignedResources.
                dt = new DataTable("#TempExecResources");
                dt.Columns.Add("ResourceGuid", typeof(Guid));
                dt.Columns.Add("TaskInstanceGuid", typeof(Guid));
                dt.Columns.Add("IsLocal", typeof(bool));
                dt.Columns.Add("FailTask", typeof(bool));
                dt.Columns.Add("ExcParamType", typeof(string));
                dt.Columns.Add("ExcParamValue", typeof(string));
                // The version must implement IClientTask and derive from VersionItemBase, or these
                // casts throw InvalidCastException.
                var tv = VersionItem.GetVersion(taskVersionGuid);
                isServerTypeTask = ((IClientTask)tv).IsServerTypeTask();
                bool isTaskReplicable = ((VersionItemBase)tv).IsReplicable();

                // When this mode is on, local computers with an unknown trust state are not failed
                // as legacy agents.
                bool lacm = Core.LegacyAgentCommunicationMode;
                if (profiler != null)
                {
                    CodeProfiler.Attach(profiler, "lacm", lacm);
                }

                // Members of the predefined collection are exempt from the legacy trust failure.
                // The set is empty if that collection item does not exist.
                Brareza.Common.Collections.Generic.ISet<Guid> predefinedComputers = GetPredefinedComputers();
                if (profiler != null)
                {
                    CodeProfiler.AttachPositiveCountOf(profiler, "predefinedComputers", predefinedComputers);
                }
                IList<Guid> unkownResources = null;
                int locallyManagedCount = 0;
                int trustStatesCount = 0;
                // The finally block ends the bulk load and records the counters on both early
                // returns and on exceptions.
                try
                {
                    // Suspends DataTable notifications and index maintenance while rows are added;
                    // EndLoadData in finally restores them.
                    dt.BeginLoadData();
                    Brareza.Common.Collections.Generic.ISet<Guid> locallyManaged;
                    IDictionary<Guid, AgentTrustState> trustStates;
                    var targetDevices = TaskTargetDeviceCache.GetTargetDevices();
                    // First pass uses the full cached device map, and its counters start the ref
                    // totals.
                    ResolveAssignedResources(
                        assignedResources, targetDevices,
                        out locallyManaged, ref locallyManagedCount,
                        out trustStates, ref trustStatesCount
                        );
                    unkownResources = PrepareAssignedResources(dt, isTaskReplicable, lacm, assignedResources, targetDevices, predefinedComputers,
                        locallyManaged, trustStates);
                    // Fast path: every resource was found in the cache, so no retry or warning is
                    // needed.
                    if ((unkownResources == null)
                        || (0 >= unkownResources.Count))
                    {
                        return null;
                    }
                    // Unknown GUIDs are logged at profile severity only when task-execution
                    // logging is enabled, and this happens before the retry.
                    if (LogHelper.TaskExecution > 0
                        && EventLog.IsProfile)
                    {
                        LogUnknownResources(EventLog.SEVERITY_PROFILE, unkownResources, me);
                    }

                    // Check cache again
                    targetDevices = TaskTargetDeviceCache.GetTargetDevices(unkownResources, true);
                    // If the second lookup finds nothing, every unknown resource becomes a plain
                    // remote row and a warning is logged.
                    if (targetDevices == null
                        || targetDevices.Count <= 0)
                    {
                        PrepareAssignedUnknownResources(dt, unkownResources, me);
                        return unkownResources;
                    }
                    // Second pass covers only the previously unknown resources. Counters keep
                    // adding through ref, so the profiler shows totals for both passes.
                    ResolveAssignedResources(
                        unkownResources, targetDevices,
                        out locallyManaged, ref locallyManagedCount,
                        out trustStates, ref trustStatesCount
                        );
                    unkownResources = PrepareAssignedResources(dt, isTaskReplicable, lacm, unkownResources, targetDevices, predefinedComputers,
                        locallyManaged, trustStates);
                    // Resources still missing after the retry still get rows, as remote and
                    // non-failing, so each assigned resource ends with exactly one row.
                    if ((unkownResources != null)
                        && (0 < unkownResources.Count))
                    {
                        PrepareAssignedUnknownResources(dt, unkownResources, me);
                    }
                    // Returns the list left after the second pass, which is null when the retry
                    // found all of them.
                    return unkownResources;
                }
                finally
                {
                    if (profiler != null)
                    {
                        CodeProfiler.AttachPositive(profiler, "locallyManaged", locallyManagedCount);
                        CodeProfiler.AttachPositive(profiler, "trustStates", trustStatesCount);
                        CodeProfiler.AttachPositiveCountOf(profiler, "unknownResources", unkownResources);
                    }
                    dt.EndLoadData();
                }
            }
        }

        /// <summary>
        /// Collects the locally managed computers among the candidates. Trust states are fetched
        /// only when that set is non-empty; otherwise a shared empty dictionary is used. The ref
        /// counters add up over calls.
        /// </summary>
        private static void ResolveAssignedResources(
            ICollection<Guid> assignedResources,
            IDictionary<Guid, TaskTargetDeviceEntry> targetDevices,
            out Brareza.Common.Collections.Generic.ISet<Guid> locallyManaged,
            ref int locallyManagedCount,
            out IDictionary<Guid, AgentTrustState> trustStates,
            ref int trustStatesCount)
        {
            locallyManaged = GetLocallyManagedComputers(targetDevices, assignedResources);
            locallyManagedCount += locallyManaged.Count;
            trustStates = locallyManaged.Count > 0 ? AgentDataProtection.GetAgentTrustStates(locallyManaged) : Brareza.Common.Collections.Generic.EmptyDictionary<Guid, AgentTrustState>.Instance;
            trustStatesCount += trustStates.Count;
        }

        /// <summary>
        /// Decides the row for each resource. A local computer fails with the legacy exception when
        /// its trust state is unknown, legacy mode is off, it is managed and it is not predefined.
        /// It fails with the revoked exception when trust is revoked, and runs normally otherwise.
        /// A resource missing from the cache gets no row and is returned as unknown. A remote
        /// resource runs when the task is replicable and otherwise fails as not replicable.
        /// </summary>
        private static IList<Guid> PrepareAssignedResources(
            DataTable dt,
            bool isTaskReplicable,
            bool lacm,
            IEnumerable<Guid> assignedResources,
            IDictionary<Guid, TaskTargetDeviceEntry> targetDevices,
            Brareza.Common.Collections.Generic.ISet<Guid> predefinedComputers,
            Brareza.Common.Collections.Generic.ISet<Guid> locallyManaged,
            IDictionary<Guid, AgentTrustState> trustStates)
        {
            List<Guid> unkownResources = null;
            foreach (Guid resourceGuid in assignedResources)
            {
                // A fresh child instance GUID is made for every resource, and it is simply not
                // used when the resource turns out to be unknown.
                Guid taskInstanceGuid = Guid.NewGuid();
                if (IsLocal(targetDevices, resourceGuid))
                {
                    // A computer with no trust state entry, which includes every one outside the
                    // locally managed set, counts as Unknown.
                    if (!trustStates.TryGetValue(resourceGuid, out AgentTrustState trustState))
                        trustState = AgentTrustState.Unknown;
                    // Example: a local, managed, non-predefined computer with no trust entry while
                    // legacy mode is off gets FailTask true with the legacy exception pair.
                    if (trustState == AgentTrustState.Unknown
                        && !lacm
                        && locallyManaged.Contains(resourceGuid)
                        && !predefinedComputers.Contains(resourceGuid))
                    {
                        dt.Rows.Add(resourceGuid, taskInstanceGuid, true, true,
                            ParamLegacyResourceException.ParamType, ParamLegacyResourceException.ParamValue);
                    }
                    else if (trustState == AgentTrustState.Revoked)
                    {
                        dt.Rows.Add(resourceGuid, taskInstanceGuid, true, true,
                            ParamRevokedResourceException.ParamType, ParamRevokedResourceException.ParamValue);
                    }
                    else
                        dt.Rows.Add(resourceGuid, taskInstanceGuid, true, false);
                }
                else if (!IsPresent(targetDevices, resourceGuid))
                {
                    // The list is created only when needed, so a null return means no unknown
                    // resources.
                    if (unkownResources == null)
                        unkownResources = new List<Guid>(8);
                    unkownResources.Add(resourceGuid);
                }
                else if (isTaskReplicable)
                    dt.Rows.Add(resourceGuid, taskInstanceGuid, false, false);
                else
                    dt.Rows.Add(resourceGuid, taskInstanceGuid, false, true,
                        ParamNotReplicableTaskException.ParamType, ParamNotReplicableTaskException.ParamValue);
            }
            return unkownResources;
        }

        /// <summary>
        /// Unknown resources are written as remote, non-failing rows, so their child instances are
        /// still created; a warning listing them follows.
        /// </summary>
        private static void PrepareAssignedUnknownResources(DataTable dt, ICollection<Guid> unknownResources, IClientTaskExecutionInstanceV2 instance)
        {
            foreach (Guid cacheMissResourceGuid in unknownResources)
            {
                Guid taskInstanceGuid = Guid.NewGuid();
                dt.Rows.Add(cacheMissResourceGuid, taskInstanceGuid, false, false);
            }
            LogUnknownResources(EventLog.SEVERITY_WARNING, unknownResources, instance);
        }

        /// <summary>
        /// Writes one event listing the GUIDs, headed by handler type, instance and count. The list
        /// is cut to 8 entries plus " ..." unless task-execution logging is at level 2 or higher.
        /// For example, 20 GUIDs at level 1 log 8 lines and then " ...". A null or empty list logs
        /// nothing.
        /// </summary>
        private static void LogUnknownResources(int severity, ICollection<Guid> guids, IClientTaskExecutionInstanceV2 instance)
        {
            if ((guids != null)
                && (0 < guids.Count))
            {
                // The builder comes from a pool and goes back through Exit after the event is
                // reported.
                StringBuilder sb = StringBuilderOps.Get();
                sb.AppendLine("Executing " + instance.NameHandlerTypeAbstract() + " instance " + instance.NameInstanceVersionGuid() +
                    " for unknown resources (not in task target device cache), count=" + guids.Count + ":");
                bool shrinkList = guids.Count > 8 && LogHelper.TaskExecution < 2;
                foreach (Guid guid in shrinkList ? guids.Take(8) : guids)
                {
                    sb.AppendLine(" " + guid + ";");
                }
                if (shrinkList)
                    sb.AppendLine(" ...");
                EventLog.ReportEvent(severity, LogCategory, sb.ToString());
                StringBuilderOps.Exit(ref sb);
            }
        }

        /// <summary>
        /// Key presence only: a cached null entry still counts as present.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        private static bool IsPresent(
            IDictionary<Guid, TaskTargetDeviceEntry> targetDevices,
            Guid guid)
        {
            return targetDevices.ContainsKey(guid);
        }

        /// <summary>
        /// A missing key, a null entry or a non-local entry all return false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        private static bool IsLocal(
            IDictionary<Guid, TaskTargetDeviceEntry> targetDevices,
            Guid guid)
        {
            return targetDevices.TryGetValue(guid, out var entry) && entry != null && entry.IsLocal;
        }

        /// <summary>
        /// Keeps candidates whose cache entry is both local and managed. The initial capacity is
        /// capped at 100, so large candidate lists grow the set as needed.
        /// </summary>
        private static Brareza.Common.Collections.Generic.Set<Guid> GetLocallyManagedComputers(
            IDictionary<Guid, TaskTargetDeviceEntry> targetDevices,
            ICollection<Guid> candidates)
        {
            Brareza.Common.Collections.Generic.Set<Guid> ret = new Brareza.Common.Collections.Generic.Set<Guid>(Math.Min(100, candidates.Count));
            foreach (Guid guid in candidates)
            {
                if (targetDevices.TryGetValue(guid, out TaskTargetDeviceEntry entry) && entry.IsLocal && entry.IsManaged)
                    ret.Add(guid);
            }
            return ret;
        }

        /// <summary>
        /// Returns the cached members of the predefined collection when that item exists as an
        /// explicit-resource collection, and a shared empty set otherwise.
        /// </summary>
        private static Brareza.Common.Collections.Generic.ISet<Guid> GetPredefinedComputers()
        {
            return
                Item.TryGetItem(PredefinedComputersGuid, out NSDataSrcBasedWithExplicitResourceCollection x) ?
                CollectionMembershipCache.GetMembers(PredefinedComputersGuid) : Brareza.Common.Collections.Generic.EmptySet<Guid>.Instance;
        }

        /// <summary>
        /// Hands the classified rows to the database. Perform is given the temp table name with its
        /// create and drop statements and an action. The action runs CtsStartTaskExecution in a
        /// transaction with deadlock retry, passing the parent instance GUID, the version, local
        /// time and the server-type flag. The temp table column types must line up with the
        /// DataTable columns built in PrepareAssignedResources.
        /// </summary>
        private void BulkLoadAssignedResources(DataTable dt, TaskInstanceGuid taskInstanceGuid, bool isServerTypeTask)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(this, "BulkLoadAssignedResources"))
            {
                // Uses its own admin context instead of the caller's.
                using (AdminDatabaseContext ctx = Brareza.Database.DatabaseContext<AdminDatabaseContext>.GetContext())
                {
                    if (profiler != null)
                    {
                        CodeProfiler.AttachCount(profiler, "rows", dt.Rows);
                    }
                    BrarezaSqlHelper.Perform(ctx, dt,
                        "#TempExecResources",
                        "create table #TempExecResources ([ResourceGuid] uniqueidentifier, [TaskInstanceGuid] uniqueidentifier, [IsLocal] bit, [FailTask] bit, [ExcParamType] nvarchar(255), [ExcParamValue] ntext)",
                        "drop table #TempExecResources",
                        ac =>
                            AdminDatabaseContext.PerformTransactedDeadlockRetry(c =>
                                DatabaseAbilities.ExecuteNonQuery(
                                    CommandType.StoredProcedure,
                                    "CtsStartTaskExecution",
                                    "@ParentTaskInstanceGuid", taskInstanceGuid.SafeGuid(),
                                    "@TaskVersionGuid", m_taskVersionGuid.SafeGuid(),
                                    "@CurrentTime", DateTime.Now,
                                    "@IsServerTypeTask", isServerTypeTask),
                                "Creating task execution instance set.", LogCategory),
                        0);
                }
            }
        }
        /// <summary>
        /// This function should no longer be used.
        /// </summary>
        [Obsolete("This function should no longer be used.")]
        public static void InsertAssignedClientTaskResource(
            SqlCommand cmd,
            Guid parentTaskInstanceGuid,
            Guid resourceGuid,
            Guid taskInstanceGuid,
            TaskVersionGuid taskVersionGuid,
            string executedBy, string instanceName)
        {
            // Inserts a single resource assignment with an empty job node GUID and the DoNothing
            // operation.
            DbHelper.ExecuteStoredProcNonQuery(cmd, "CtsInsertClientTaskResourceAssignment",
                "@ParentTaskInstanceGuid", SqlDbType.UniqueIdentifier, parentTaskInstanceGuid,
                "@ResourceGuid", SqlDbType.UniqueIdentifier, resourceGuid,
                "@TaskInstanceGuid", SqlDbType.UniqueIdentifier, taskInstanceGuid,
                "@TaskVersionGuid", SqlDbType.UniqueIdentifier, taskVersionGuid.SafeGuid(),
                "@JobNodeGuid", SqlDbType.UniqueIdentifier, Guid.Empty,
                "@ExecutedBy", SqlDbType.NVarChar, executedBy,
                "@InstanceName", SqlDbType.NVarChar, instanceName,
                "@Operation", SqlDbType.Int, (int)TaskInstanceOperation.DoNothing
            );
        }
        /// <summary>
        /// This function should no longer be used.
        /// </summary>
        [Obsolete("This function should no longer be used.")]
        public static void UpdateHierarchyReplicatedInstances(SqlCommand cmd,
            TaskInstanceGuid parentTaskInstanceGuid)
        {
            // Errors are logged and not thrown, so callers never see a failure.
            try
            {
                int count = DbHelper.ExecuteStoredProcNonQuery(cmd,
                    "CtsUpdateHierarchyReplicatedInstancesNsTime",
                    "@ParentTaskInstanceGuid", SqlDbType.UniqueIdentifier,
                    parentTaskInstanceGuid.SafeGuid(),
                    "@CurrentTime", SqlDbType.DateTime, DateTime.Now);
                // The logged count is the value the stored procedure call returns.
                EventLog.ReportInfo("Updated " + count + " instances that need to be replicated");
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Unable to update instances that need to be replicated", ex);
            }
        }

        /// <summary>
        /// This function should no longer be used. It usage can brake client tasks replication and running of
        /// replicated tasks on children NS.
        /// This method will be removed in the next release.
        /// </summary>
        [Obsolete("This function should no longer be used. It usage can brake client tasks replication and " +
            "running of replicated tasks on children NS. This method will be removed in the next release.")]
        public static void DeleteHierarchyReplicatedInstances(SqlCommand cmd,
            TaskInstanceGuid parentTaskInstanceGuid)
        {
            // Deadlocks are rethrown after logging, so an enclosing retry can repeat the call.
            // Every other error is logged and swallowed.
            try
            {
                int deleted = DbHelper.ExecuteStoredProcNonQuery(cmd,
                    "CtsDeleteHierarchyReplicatedInstances",
                    "@ParentTaskInstanceGuid", SqlDbType.UniqueIdentifier,
                    parentTaskInstanceGuid.SafeGuid());
                EventLog.ReportInfo("Removed " + deleted + " instances that would have been double-replicated");
            }
            catch (Exception ex)
            {
                if (DbHelper.IsDeadlockException(ex))
                {
                    EventLog.ReportInfo("DeadLock, will retry again.");
                    throw;
                }
                EventLog.ReportException("Unable to delete instances that would be replicated", ex);
            }
        }
        /// <summary>
        /// Do not use this function
        /// </summary>
        [Obsolete("Do not use this function")]
        public static void UpdateSiteAssignments(SqlCommand cmd, TaskInstanceGuid parentTaskInstanceGuid)
        {
            // For each unmanaged computer under the parent task, finds a site service from manual
            // assignment or from its IP address, then saves all pairs in one call. A failing row
            // is logged and skipped, and a failure of the whole step is logged without being
            // thrown.
            try
            {
                TaskTargetDeviceCache.EnsureDatabaseCacheIsUpToDate();
                DataTable dt = DbHelper.ExecuteStoredProcDataTable(cmd,
                    "CtsGetUnmanagedComputersByParentTask",
                    "@ParentTaskInstanceGuid", SqlDbType.UniqueIdentifier,
                    parentTaskInstanceGuid.SafeGuid());
                Dictionary<Guid, Guid> computerAndSiteServer = new Dictionary<Guid, Guid>();
                foreach (DataRow dr in dt.Rows)
                {
                    BrarezaResourceGuid resGuid = new BrarezaResourceGuid(dr["_ResourceGuid"].ToString());
                    try
                    {
                        Brareza.Common.Collections.Generic.Set<IPAddress> ips = new Brareza.Common.Collections.Generic.Set<IPAddress>();
                        // An empty or missing address leaves the set empty. A malformed one makes
                        // IPAddress.Parse throw, which the per-row handler logs.
                        if (!dr.IsNull("IP Address") && !string.IsNullOrEmpty(dr["IP Address"].ToString()))
                            ips.Add(IPAddress.Parse(dr["IP Address"].ToString()));
                        Guid siteServer = GetSiteServiceForComputer(resGuid, ips);
                        if (Guid.Empty != siteServer)
                            computerAndSiteServer.Add(resGuid.SafeGuid(), siteServer);
                        else
                            EventLog.ReportError("Unable to find a valid site server for computer: " + resGuid);
                    }
                    catch (Exception ex)
                    {
                        EventLog.ReportException("Error updating record for computer: " + resGuid, ex);
                    }
                }
                // Runs only after all rows are processed, with whatever pairs succeeded.
                ClientTaskServersHelper.InsertTaskServerAssignment(computerAndSiteServer);
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Site assignments update failed.", ex);
            }
        }
        /// <summary>
        /// Starts from the site service assigned to this server's own computer as a default. Manual
        /// assignment is tried first, and site lookup by address only when that returns null or
        /// nothing. The first service in the set's enumeration order wins; if neither lookup finds
        /// one, the default is returned.
        /// </summary>
        public static Guid GetSiteServiceForComputer(BrarezaResourceGuid resourceGuid, IEnumerable<IPAddress> ipList)
        {
            // The task service controller item scopes both locator lookups.
            TaskServiceController controller = Item.GetItem<TaskServiceController>(TaskServiceController.TaskServiceGuid);

            // Find the core's site service
            Guid coreSiteService = SiteServiceRelationCache.GetSiteServiceByComputerByType(
                Core.NSResourceGuid, TaskServiceResource.TaskServiceResourceTypeGuid);

            // Find the computer's site service based on manual assignment
            Brareza.Common.Collections.Generic.ISet<Guid> siteServices = SiteServiceLocator.GetSiteServiceIdsByManualAssignment(
                resourceGuid.SafeGuid(),
                controller);
            if (siteServices == null || siteServices.Count == 0)
            {
                siteServices = SiteServiceLocator.GetSiteServiceIdsForAddressesBySite(
                    ipList,
                    controller);
            }
            if (siteServices != null)
            {
                foreach (Guid service in siteServices)
                {
                    coreSiteService = service;
                    break;
                }
            }
            return coreSiteService;
        }
        /// <summary>
        /// This function should no longer be used.
        /// </summary>
        [Obsolete("This function should no longer be used.")]
        public static void SaveTaskServerAssignments(Dictionary<Guid, Guid> computerAndSiteServer)
        {
            // Passes the map straight to the shared insert helper.
            ClientTaskServersHelper.InsertTaskServerAssignment(computerAndSiteServer);
        }

        /// <summary>
        /// Only the Normal internal instance type reports child instances.
        /// </summary>
        protected override bool HasChildInstances
        {
            get { return TaskExecutionInstanceType.Normal == m_internalInstanceType; }
        }

        /// <summary>
        /// Loads the task version on every call and casts it to IClientTask. Callers such as the
        /// request inserts and the stop paths each pay that lookup.
        /// </summary>
        public bool IsServerTypeTask()
        {
            IClientTask ct = (IClientTask)VersionItem.GetVersion(TaskVersionGuid);
            return ct.IsServerTypeTask();
        }

        /// <summary>
        /// A client instance writes its own request row with its parent, resource, version and
        /// operation. The status is sent only when updateInstanceStatus is true and as DBNull
        /// otherwise. Parents use the base behavior.
        /// </summary>
        protected override void InsertTaskInstanceRequest(DatabaseContext ctx,
            TaskInstanceOperation operation,
            bool updateInstanceStatus)
        {
            if (IsClientTaskInstance)
            {
                using (SqlCommand cmd = (SqlCommand) ctx.CreateCommand())
                {
                    if (EventLog.IsVerbose)
                        EventLog.ReportVerbose("Inserting '" + operation + "' request for: " +
                                               this.NameInstanceVersionGuid());
                    object instanceStatus = DBNull.Value;
                    if (updateInstanceStatus)
                        instanceStatus = InstanceStatus;
                    DbHelper.ExecuteStoredProcNonQuery(cmd,
                        "CtsInsertClientTaskInstanceRequest",
                        "@TaskInstanceGuid", SqlDbType.UniqueIdentifier, m_taskInstanceGuid.SafeGuid(),
                        "@ParentTaskInstanceGuid", SqlDbType.UniqueIdentifier, m_parentTaskInstanceGuid,
                        "@ResourceGuid", SqlDbType.UniqueIdentifier, m_resourceGuid.SafeGuid(),
                        "@TaskVersionGuid", SqlDbType.UniqueIdentifier, m_taskVersionGuid.SafeGuid(),
                        "@Operation", SqlDbType.Int, (int) operation,
                        "@InstanceStatus", SqlDbType.Int, instanceStatus,
                        "@IsServerTypeTask", SqlDbType.Bit, IsServerTypeTask()
                        );
                }
            }
            else
                base.InsertTaskInstanceRequest(ctx, operation, updateInstanceStatus);
        }

        /// <summary>
        /// The in-memory status becomes Stopped before the data layer call, so it already reads
        /// Stopped even if that call throws.
        /// </summary>
        protected override void InsertStopRequest(DatabaseContext ctx)
        {
            if (IsClientTaskInstance)
            {
                if (EventLog.IsVerbose)
                    EventLog.ReportVerbose("Inserting 'stop' request for: " + this.NameInstanceVersionGuid());
                m_instanceStatus = TaskInstanceStatus.Stopped;
                DataAccessLayer<TaskInstance>.Instance.StopClientTaskInstance(
                    m_taskInstanceGuid.SafeGuid(),
                    m_parentTaskInstanceGuid,
                    m_resourceGuid.SafeGuid(),
                    m_taskVersionGuid.SafeGuid(),
                    IsServerTypeTask());
            }
            else
                base.InsertStopRequest(ctx);
        }

        /// <summary>
        /// A kill also sets the in-memory status to Stopped, the same as a stop; the data layer
        /// call is what differs.
        /// </summary>
        protected override void InsertKillRequest(DatabaseContext ctx)
        {
            if (IsClientTaskInstance)
            {
                if (EventLog.IsVerbose)
                    EventLog.ReportVerbose("Inserting 'kill' request for: " + this.NameInstanceVersionGuid());
                m_instanceStatus = TaskInstanceStatus.Stopped;
                DataAccessLayer<TaskInstance>.Instance.KillClientTaskInstance(
                    m_taskInstanceGuid.SafeGuid(),
                    m_parentTaskInstanceGuid,
                    m_resourceGuid.SafeGuid(),
                    m_taskVersionGuid.SafeGuid(),
                    IsServerTypeTask());
            }
            else
                base.InsertKillRequest(ctx);
        }

        /// <summary>
        /// Base completion runs first; a client instance then also marks its own record complete
        /// through the data layer.
        /// </summary>
        protected override void OnComplete(DatabaseContext ctx, int returnCode, bool success)
        {
            base.OnComplete(ctx, returnCode, success);
            if (IsClientTaskInstance)
            {
                DataAccessLayer<TaskInstance>.Instance.CompleteClientTaskInstance(
                    TaskInstanceGuid.SafeGuid());
            }
        }

        /// <summary>
        /// Maps the three client-side intermediate event types, case-insensitively, to localized
        /// history text. These are the same events that Progress checks, and every other type goes
        /// to the base class.
        /// </summary>
        protected override string GetLocalizedTextForEvent(string eventType)
        {
            //special case client task intermediate events - but let everyone else take care of themselves.
            if (String.Compare(eventType, "ClientTaskSentIntermediateEvent", StringComparison.OrdinalIgnoreCase) ==
                0)
                return ResMgr.GetString("agentDownloadedTask");
            if (String.Compare(eventType, "ClientTaskStatusReceivedIntermediateEvent", StringComparison.OrdinalIgnoreCase) ==
                0)
                return ResMgr.GetString("agentReturnedStatus");
            if (String.Compare(eventType, "ClientTaskWaitingForMaintenanceWindowEvent", StringComparison.OrdinalIgnoreCase) ==
                0)
                return ResMgr.GetString("waitForMantWind");
            return base.GetLocalizedTextForEvent(eventType);
        }
        /// <summary>
        /// Returns the base stop count unchanged. Only parents refresh the task servers afterwards.
        /// </summary>
        public override int Stop(DatabaseContext ctx, ref int totalNotStopped)
        {
            int countStarted = base.Stop(ctx, ref totalNotStopped);
            if (!IsClientTaskInstance)
            {
                BaseClientTask.RefreshTaskServers();
            }
            return countStarted;
        }
        /// <summary>
        /// Queries by the raw GUID of this instance.
        /// </summary>
        public virtual int GetReplicatedChildInstanceCount()
        {
            return DataAccessLayer<TaskInstance>.Instance.GetCountOfReplicatedInstances(TaskInstanceGuid.Guid);
        }

        /// <summary>
        /// Resource manager keyed by this type, used for every localized string in the class.
        /// </summary>
        private static readonly BrarezaResourceManager ResMgr =
            BrarezaResourceManager.GetResourceManager(typeof (ClientTaskExecutionInstance));

        /// <summary>
        /// Serialized once when the type loads and written into the ExcParamType and ExcParamValue
        /// columns of failing child rows. Each name matches a case in GetExceptionMessage, so those
        /// children show a localized reason.
        /// </summary>
        internal static ParamInfo ParamLegacyResourceException =
            ParameterValueCollection.SerializeParemeterValue(true, "AgentTrustStateLegacyException");
        internal static ParamInfo ParamRevokedResourceException =
            ParameterValueCollection.SerializeParemeterValue(true, "AgentTrustStateRevokedException");
        internal static ParamInfo ParamNotReplicableTaskException =
            ParameterValueCollection.SerializeParemeterValue(true, "TaskIsNotReplicable");

        /// <summary>
        /// Identifies the collection item read by GetPredefinedComputers.
        /// </summary>
        private static readonly Guid PredefinedComputersGuid = new Guid("BA2E721E-CB8B-4c5a-B24C-5788D0EBA069");
    }
}
