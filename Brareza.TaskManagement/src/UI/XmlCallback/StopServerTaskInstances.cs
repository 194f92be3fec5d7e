/*
 * Stops task instances named in an XML callback request, either within the request or through a
 * delayed background callback when the set is large. WriteResponse reads the instance GUIDs. A
 * "get types" request only writes a confirmation prompt with the instance count. Otherwise
 * DecideAsync checks the top-level count and the count including children against thresholds, and
 * either schedules StopTaskInstancesCallback with the GUIDs joined by commas or stops them at
 * once. StopTaskInstances first raises hierarchy stop events for replicated instances on child
 * servers. It then stops each instance through a deadlock-retrying helper, sums the stopped and
 * not-stopped counts, and schedules server task processing.
 */
using System;
using System.Collections.Generic;
using Brareza.NS.Logging;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Data;
using System.IO;
using static Brareza.NS.Configuration.Core;
using Brareza.TaskManagement.DAL;
using Brareza.Diagnostics.Utility;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Replication.Hierarchy;
using Brareza.TaskManagement.Hierarchy;
using Brareza.Profiling.CodeProfiling;
using Brareza.Database;
using Brareza.NS.ContextManagement;
using Brareza.TaskManagement.ServerTasks;
using Brareza.Common.Threading;

namespace Brareza.TaskManagement.UI.XmlCallback
{
    using System.Runtime.InteropServices;
    [Guid("92b7e379-14bc-47cf-8e26-66372a31ff03")]
    public class StopServerTaskInstances : BaseTaskInstanceRequest
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(StopServerTaskInstances));

        private const string LogCategory = "StopServerTaskInstances";
        //threshold for enabling stop asynchronously of the whole instance tree
        private static int TaskAsyncStopCountThreshold { get { return Settings.GetInt("TaskAsyncStopCountThreshold", 10, Int32.MaxValue, 1000); } }

        /// <summary>
        /// Running totals of instances stopped and not stopped; NonStopped is a public field so it
        /// can be passed by ref to ITaskExecutionInstance.Stop.
        /// </summary>
        public class StopStatus
        {
            public int Stopped;
            public int NonStopped;
        }
        /// <summary>
        /// Evaluate the response and either stop the instances or get types.
        /// </summary>
        /// <param name="responseWriter"></param>
        protected override void WriteResponse(StringWriter responseWriter)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "WriteResponse"))
            {
                Set<Guid> instanceGuids = ReadGuidSet();
                if (profiler != null) CodeProfiler.AttachCount(profiler, "instances", instanceGuids);

                // The preview only counts and formats a prompt with the count in place of {0};
                // nothing is stopped on this path.
                if (IsGetTypesRequest)
                {
                    //no need to filter deep nesting in the preview - it will be handled in StopTaskInstances
                    int top = InstanceCount(instanceGuids);
                    string message =
                        _rm.GetString("instancesonly") ?? "Are you sure you want to stop the {0} selected instance(s) and all children?";
                    responseWriter.Write(message, top);
                    return;
                }

                //otherwise stop them:
                if (instanceGuids.Count <= 0)
                    return;

                //decide if you need to run this async
                string instantMessage = DecideAsync(instanceGuids);
                // A non-null message means the async path: the message is logged as a warning and
                // sent back to the caller, and the GUIDs are passed to the delayed callback as one
                // comma-separated string that StopTaskInstancesCallback turns back into GUIDs.
                if (instantMessage != null)
                {
                    EventLog.ReportWarning(instantMessage, LogCategory);
                    ScheduleDelayed(StopTaskInstancesCallback, Brareza.Diagnostics.Utility.GuidOps.Glue(instanceGuids, ','));
                    responseWriter.Write(instantMessage);
                    return;
                }

                // The cast selects the ICollection<Guid> overload. On the synchronous path, text
                // is written only when some instances were not stopped, so full success returns an
                // empty response.
                StopStatus status = StopTaskInstances((ICollection<Guid>)instanceGuids);
                if (status.NonStopped > 0)
                    responseWriter.Write(_rm.GetString("notStopped"));
            }
        }

        /// <summary>
        /// Decide weather the instance tree is too large, and the operation is better run asynchronously.
        /// </summary>
        /// <param name="instances"></param>
        /// <returns></returns>
        private static string DecideAsync(ICollection<Guid> instances)
        {
            // The cheap top-level count is checked first, and the full tree is counted only when
            // that count is within its threshold; for example, if TaskAsyncStopCountThreshold is
            // set to 1000, five selected instances with 1200 instances in their trees give a tree
            // count of 1200, which is above 1000, so the stop runs asynchronously.
            int count = instances.Count;
            if (count > TaskAsyncTopInstanceCountThreshold)
            {
                string msg = string.Format(_rm.GetString("asyncTopStopStarted") ?? "There are too many instances to stop: {0}, operation will run asynchronously.", count);
                return msg;
            }
            else
            {
                int totalcount = InstanceTreeCount(instances);
                if (totalcount > TaskAsyncStopCountThreshold)
                {
                    string msg = string.Format(_rm.GetString("asyncStopStarted") ?? "There are too many instances (with children) to stop: {0}, operation will run asynchronously.", totalcount);
                    return msg;
                }
            }
            // Null tells WriteResponse to stop the instances synchronously within the request.
            return null;
        }

        private static void StopTaskInstancesCallback(object state)
        {
            try
            {
                // Runs outside the request, so any failure is logged here instead of propagating
                // out of the scheduled callback.
                var guids = AllGuids(state);
                EventLog.ReportInfo("Asynchronous task instance stop launched for " + guids.Count + " instances.");
                StopTaskInstances((ICollection<Guid>)guids);
            }
            catch (Exception exc)
            {
                EventLog.ReportException("Failed to stop task instances.", exc);
            }
        }

        /// <summary>
        /// Handles hierarchical stop of instances.
        /// 
        /// It looks for instance on child NS-es and raises an event with instance guids for such instances.
        /// </summary>
        /// <param name="taskInstances"></param>
        private static void RaiseHierarchyStopEvent(ICollection<Guid> taskInstances)
        {
            using (CodeProfiler profiler = CodeProfiler.StartProfilingNamedSubOperation(LogCategory, "RaiseHierarchyStopEvent"))
            {
                //get all the task instances that were imported from replication
                List<ReplicatedTaskInstanceRow> replicated = TaskInstance.Instance.GetReplicatedTaskInstances(taskInstances);
                if (profiler != null) CodeProfiler.AttachCount(profiler, "instances", replicated);
                // When no selected instance was imported through replication, no child server gets
                // an event.
                if (replicated == null || replicated.Count <= 0)
                    return;

                //raise an event if any of these instances is meant for the replicated NS
                foreach (HierarchyNodeItem node in NodeManager.GetChildren())
                {
                    // For each child server, this collects the distinct ParentTaskInstanceGuid
                    // values of the replicated rows whose SourceNsGuid matches that server; for
                    // example, three rows from one child that share one parent GUID produce a
                    // single entry.
                    Set<Guid> childInstances = new Set<Guid>(128);
                    foreach (ReplicatedTaskInstanceRow instance in replicated)
                        if (instance.SourceNsGuid == node.ServerGuid && !childInstances.Contains(instance.ParentTaskInstanceGuid))
                            childInstances.Add(instance.ParentTaskInstanceGuid);
                    if (childInstances.Count > 0)
                    {
                        if (EventLog.IsVerbose)
                            EventLog.ReportVerbose("Found " + childInstances.Count + " replicated task instance(s) on child NS - " + node.ServerName);
                        StopTaskInstancesEvent stopEvent = Item.CreateInstance<StopTaskInstancesEvent>();
                        // If the event item cannot be created, that child is skipped and the loop
                        // moves on to the next child.
                        if (stopEvent != null)
                        {
                            stopEvent.TaskInstances.AddRange(childInstances);
                            stopEvent.Name = "Stop task instances on " + node.ServerName;
                            // The flags are set before Create so the stored event carries them
                            // when it is raised to the child.
                            stopEvent.ExecuteOnImport = true;
                            stopEvent.DeleteOnCompletion = true;
                            stopEvent.Create(Constants.Guids.Product);

                            EventLog.ReportInfo("Raise stop event for " + childInstances.Count + " task instances on child NS - " + node.ServerName);
                            
                            HierarchyEvent.Raise(stopEvent, node, true);
                        }
                    }
                }
            }
        }

        private static object StopInstanceDelegate(DatabaseContext dataBaseContext, Object instance)
        {
            // Called through RepeatForDeadlocks, which passes the database context and the
            // instance; both are required.
            if ( dataBaseContext == null )
                throw new ArgumentNullException("dataBaseContext");
            if ( instance == null )
                throw new ArgumentNullException("instance");

            StopStatus status = new StopStatus();
            
            // An object that is not an ITaskExecutionInstance produces a StopStatus with both
            // counts at zero.
            ITaskExecutionInstance exinstance = instance as ITaskExecutionInstance;
            if (exinstance != null)
                status.Stopped = exinstance.Stop(dataBaseContext, ref status.NonStopped);
            return status;
        }

        internal static StopStatus StopTaskInstances(ICollection<Guid> taskInstances)
        {
            // Null or empty input returns zero counts without opening a database context, raising
            // events or scheduling processing.
            if (taskInstances == null || taskInstances.Count <= 0)
                return new StopStatus();
            using ( EventLog.IMeasureOperation operation = EventLog.MeasureOperation(EventLog.SEVERITY_INFORMATION, "Stopping task instances", LogCategory, "StopTaskInstances") )
            using (AdminDatabaseContext dataBaseContext = DatabaseContext<AdminDatabaseContext>.GetContext())
            {
                if (operation != null && operation.IsProfiling)
                    operation.AttachProfilerParameter("count", taskInstances.Count);
                // Hierarchy events are raised for the whole input set before any local instance is
                // stopped.
                if (HierarchyHelper.IsHierarchyMember)
                {
                    RaiseHierarchyStopEvent(taskInstances);
                }

                StopStatus status = new StopStatus();

                TimeoutCheck checker = new TimeoutCheck(50000000, false);
                // The progress counter exists only when a measurement operation was returned; a
                // using block on a null value is allowed and disposes nothing.
                using (FetchCounter counter = operation == null ? null : new FetchCounter()
                {
                    Total = taskInstances.Count,
                    NoNames = true,
                    ShowETA = true,
                    ShowPCT = true
                })
                {
                    if (counter != null)
                        operation.AttachCompletionParameters(counter);
                    foreach (Guid instanceGuid in taskInstances)
                    {
                        if (counter != null)
                            counter.NextApplicable();
                        if (operation != null)
                            operation.ReportProgress(EventLog.SEVERITY_PROFILE, counter, checker, instanceGuid);
                        try
                        {
                            //do a check first if the instance exists:
                            ITaskExecutionInstance instance = TaskExecutionInstance.GetTaskInstance(instanceGuid);
                            if (instance == null)
                            {
                                EventLog.ReportWarning("Task instance not found, skipped: " + instanceGuid);
                                continue;
                            }

                            //else just stop them:
                            Object ret = null;
                            try
                            {
                                // Thread aborts are rethrown so this catch block does not swallow
                                // them. Any other failure is logged, leaves ret null and moves on
                                // to the next instance, so one failing instance does not halt the
                                // rest.
                                ret = BrarezaSqlHelper.RepeatForDeadlocks(StopInstanceDelegate, instance, "Stopping task instance",
                                                                          LogCategory);
                            }
                            catch (System.Threading.ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception exc)
                            {
                                EventLog.ReportException("Failed to stop task instance: " + instanceGuid, exc);
                            }
                            if (ret == null)
                                continue;
                            StopStatus statInstance = ret as StopStatus;
                            if (statInstance != null)
                            {
                                // Per-instance results are added to the totals, so the final
                                // NonStopped sums every instance that reported stop failures.
                                status.Stopped += statInstance.Stopped;
                                status.NonStopped += statInstance.NonStopped;
                                if (EventLog.IsVerbose)
                                    EventLog.ReportVerbose("Stopping task instance " + instanceGuid + ", stopped=" + statInstance.Stopped + ", non-stopped=" + statInstance.NonStopped);
                            }
                            else
                                EventLog.ReportWarning("Stopping task instance " + instanceGuid + " - status unknown.");
                        }
                        catch (TaskExecutionInstanceNotFoundException exc)
                        {
                            EventLog.ReportException(EventLog.SEVERITY_WARNING, "Task instance not found: " + instanceGuid, exc);
                        }
                    }
                }
                if (operation != null)
                {
                    operation.AttachResult("stopped", status.Stopped);
                    operation.AttachResult("non-stopped", status.NonStopped);
                }
                // Processing is scheduled after the loop for any non-empty input, whatever the
                // individual outcomes were.
                ServerTaskManager.Instance.ScheduleProcessing();

                return status;
            }
        }

        public static StopStatus StopTaskInstances(GuidCollection taskInstances)
        {
            // The cast sends the call to the ICollection<Guid> overload; without it, this overload
            // would call itself.
            return StopTaskInstances((ICollection<Guid>)taskInstances);
        }
    }
}
