/*
 * Handles a request to delete task schedules and task instances whose guids arrive comma-separated
 * in the body. A GetTypes request only writes a confirmation question sized to what would be
 * deleted. Otherwise DecideAsync compares the item count and the instance tree size with
 * thresholds. It then either deletes inline or queues DeleteTaskInstancesCallback on the global
 * pool, passing the guids as a string. Both paths end in Delete, which removes schedules and then
 * instances one at a time, reports failures, and asks ServerTaskManager to schedule processing
 * from its finally block.
 */
using Brareza.Common.Collections;
using Brareza.Common.Collections.Generic;
using Brareza.Database;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI;
using Brareza.Common.Threading;
using Brareza.Diagnostics.Utility;
using Brareza.NS;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using static Brareza.NS.Configuration.Core;

using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common.XmlHttp;
using Brareza.TaskManagement.ServerTasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Linq;
using System.Threading;


namespace Brareza.TaskManagement.UI.XmlCallback
{
    /// <summary>
    /// Recursively deletes task instances for requested set of guids.
    /// </summary>
    [Guid("533D5950-1B2F-3AC3-A507-23A42F00B4AC")]
    public class DeleteServerTaskInstances : BaseTaskInstanceRequest
    {
        /// <summary>
        /// Resource strings may be missing, so each lookup below falls back through ?? to an
        /// English format string.
        /// </summary>
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(DeleteServerTaskInstances));
        private const string LogCategory = "DeleteServerTaskInstances";

        /// <summary>
        /// Tree-size limit used by the second check in DecideAsync; it is read from settings on
        /// every access rather than cached.
        /// </summary>
        private static int TaskAsyncDeleteCountThreshold
        {
            get
            {
                return Settings.GetInt("TaskAsyncDeleteCountThreshold", 100, Int32.MaxValue, 10000);
            }
        }

        protected override void WriteResponse(StringWriter responseWriter)
        {
            using (var pr = CodeProfiler.StartProfiling(LogCategory, "WriteResponse"))
            {
                // get the data for processing
                var guids = ReadGuidSet();
                if (pr != null) CodeProfiler.AttachCount(pr, "guids", guids);

                // separate instances from schedules (so that we don't need to know exact guids' types later)
                Set<Guid> instances, schedules;
                SplitInstancesFromSchedules(guids, out instances, out schedules);
                if (pr != null)
                {
                    CodeProfiler.AttachCount(pr, "instances", instances);
                    CodeProfiler.AttachCount(pr, "schedules", schedules);
                }
                if (IsGetTypesRequest) // confirmation request: describe what is going to be deleted
                {
                    // With neither schedules nor instances, the final branch runs and asks about 0
                    // selected instances.
                    if (schedules.Count > 0 && instances.Count > 0) // both type of items
                        responseWriter.Write(_rm.GetString("schedulesandinstances") ?? "Delete the selected {0} schedule(s) and {1} instance(s)?", schedules.Count, instances.Count);
                    else if(schedules.Count > 0) // only schedules
                        WriteSchedulesResponse(schedules, responseWriter);
                    else // only instances
                        WriteInstancesResponse(instances, responseWriter);
                }
                else
                {
                    // decide whether we can process it synchronously
                    string msg = DecideAsync(schedules, instances);
                    // A non-null message means the work is too large for this request: the message
                    // is logged as a warning and written back as the reply, and the whole original
                    // guid set is queued, to be split again on the worker thread.
                    if (msg != null)
                    {
                        EventLog.ReportWarning(msg, LogCategory);
                        ScheduleDelayed(DeleteTaskInstancesCallback, guids.Glue(','));
                        responseWriter.Write(msg);
                    }
                    else
                    {
                        // Inline path: failures are written to the response rather than thrown,
                        // because throwOnFailure is false.
                        Delete(responseWriter, schedules, instances, false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null to mean run now, or else the reason for going asynchronous. With the top
        /// threshold at 5, 3 schedules and 4 instances give 7 &gt; 5 and stop at the first check.
        /// With 1 schedule and 2 instances the first check passes; if those instances have 6000
        /// children each, the tree size is 1 + (2 + 12000) = 12003, which exceeds a delete
        /// threshold of 10000.
        /// </summary>
        private static string DecideAsync(ICollection<Guid> schedules, ICollection<Guid> instances)
        {
            // test for excessive size of items selected (just schedules and instances counts)
            var size = schedules.Count + instances.Count;
            if(size > TaskAsyncTopInstanceCountThreshold)
            {
                var msg = String.Format(_rm.GetString("asyncTopDeleteStarted") ?? "There are too many schedules and instances to delete: {0}, operation will run asynchronously.", size);
                return msg;
            }
            // test for total size of instances tree to delete
            // note that tree queries don't consider schedules at all cause they don't have children
            int treeSize = schedules.Count + InstanceTreeCount(instances);
            if (treeSize > TaskAsyncDeleteCountThreshold)
            {
                var msg = String.Format(_rm.GetString("asyncDeleteStarted") ?? "There are too many schedules and instances (with children) to delete: {0}, operation will run asynchronously.", treeSize);
                return msg;
            }
            return null;
        }

        /// <summary>
        /// Schedules are deleted before instances because the declarators run left to right. Both
        /// return values are failure counts: any nonzero count logs an error and, when a writer is
        /// given, writes the same text to it. ScheduleProcessing in the finally block runs on
        /// success, on failure and on rethrow alike.
        /// </summary>
        internal static void Delete(TextWriter responseWriter, ICollection<Guid> schedules, ICollection<Guid> instances, bool throwOnFailure)
        {
            try
            {
                int ss = DeleteSchedules(schedules, throwOnFailure), ii = DeleteInstances(instances, throwOnFailure);
                if (ii > 0 || ss > 0)
                {
                    string msg = String.Format(_rm.GetString("deleteFailedFor") ?? "Delete failed for {0} task instances and {1} schedules.", ii, ss);
                    EventLog.ReportError(msg);
                    if (responseWriter != null)
                        responseWriter.Write(msg);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Thread aborts pass straight through, so an abort is not logged as a delete
                // failure.
                throw;
            }
            catch (Exception ex)
            {
                // Rethrows when the caller asked for failures to surface; otherwise the exception
                // is only logged, and no failure-count message is written.
                if (throwOnFailure) throw;
                EventLog.ReportException("Failed to delete " + instances.Count + " task instances and " + schedules.Count + " schedules.", ex);
            }
            finally
            {
                ServerTaskManager.Instance.ScheduleProcessing();
            }
        }

        /// <summary>
        /// Worker-thread entry for queued deletes. It rebuilds the guid set from the comma-joined
        /// string inside an admin database context, splits it again, and deletes without a response
        /// writer. Exceptions other than thread aborts are logged here and not rethrown.
        /// </summary>
        internal static void DeleteTaskInstancesCallback(object state)
        {
            using (var pr = CodeProfiler.StartProfiling(LogCategory, "DeleteTaskInstancesCallback"))
            {
                try
                {   // start processing
                    Set<Guid> instances, schedules;
                    // The admin context is held across the split and the deletes, including the
                    // ScheduleProcessing call in Delete's finally block.
                    using (AdminDatabaseContext.GetContext())
                    {
                        var guids = AllGuids(state);
                        SplitInstancesFromSchedules(guids, out instances, out schedules);
                        if (pr != null)
                        {
                            CodeProfiler.AttachCount(pr, "guids", guids);
                            CodeProfiler.AttachCount(pr, "instances", instances);
                            CodeProfiler.AttachCount(pr, "schedules", schedules);
                        }
                        EventLog.ReportInfo("Asynchronous task instance delete launched for " + instances.Count + " instances and " + schedules.Count + " schedules.");
                        Delete(null, schedules, instances, false);
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    EventLog.ReportException("Failed to delete task instances and schedules.", ex);
                }
            }
        }

        internal static int DeleteInstances(ICollection<Guid> instances, bool throwOnFailure)
        {
            // Returns the number of failed deletions, or 0 for a null or empty collection.
            if (instances == null || instances.Count <= 0) return 0;
            using (var m = EventLog.MeasureOperation(EventLog.SEVERITY_INFORMATION, "Deleting task instances", LogCategory, "DeleteTaskInstances"))
            {
                if (m != null && m.IsProfiling)
                    m.AttachProfilerParameter("count", instances.Count);
                // prepare feedback helpers
                var fc = m == null ? null : new FetchCounter { Total = instances.Count, NoNames = true, ShowETA = true, ShowPCT = true };
                try
                {
                    if (fc != null) m.AttachCompletionParameters(fc);
                    // Five seconds in ticks, 5 × 10,000,000 = 50,000,000, passed to ReportProgress
                    // with each item.
                    var stop = new TimeoutCheck(5/*sec*/ * TimeSpan.TicksPerSecond);

                    int deleted = 0, failed = 0;
                    try
                    {
                        foreach (var item in instances)
                        {
                            if (fc != null) fc.NextApplicable();
                            if (m != null) m.ReportProgress(EventLog.SEVERITY_PROFILE, fc, stop, item);
                            try
                            {
                                // Each instance is deleted on its own through
                                // DeleteInstanceDelegate under RepeatForDeadlocks, so one failure
                                // does not stop the rest unless throwOnFailure is set.
                                BrarezaSqlHelper.RepeatForDeadlocks(DeleteInstanceDelegate, item, "Deleting task instance", LogCategory);
                                ++deleted;
                            }
                            catch (System.Threading.ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                ++failed;
                                // The failure is counted before the rethrow, so the finally block
                                // records it in the measurement results.
                                if (throwOnFailure) throw;
                                EventLog.ReportException("Failed to delete instance: " + item, ex);
                            }
                        }
                        return failed;
                    }
                    finally
                    {
                        if (m != null)
                        {
                            m.AttachResult("deleted", deleted);
                            m.AttachResult("failed", failed);
                        }
                    }
                }
                finally
                {
                    // dispose feedback helpers
                    if (fc != null) fc.Dispose();
                }
            }
        }

        /// <summary>
        /// Receives the guid boxed as state. The instance is deleted only if it still exists, but
        /// its summary row is removed either way, so a guid whose instance is already gone still
        /// has its summary cleaned up. The null result is discarded by DeleteInstances.
        /// </summary>
        private static object DeleteInstanceDelegate(DatabaseContext ctx, object state)
        {
            // handle instance
            var guid = (Guid)state;
            if (TaskExecutionInstance.InstanceExists(guid))
            {
                TaskExecutionInstance.DeleteTaskInstance(new TaskInstanceGuid(guid), ctx);
            }
            else if (EventLog.IsProfile)
            {
                EventLog.ReportProfile("Task instance does not exist: " + guid);
            }
            // handle summaries
            DataAccessLayer<DAL.TaskSummaryData>.Instance.DeleteTaskInstanceSummary(guid);
            return null;
        }

        /// <summary>
        /// Mirrors DeleteInstances for schedules, deleting each one through Item.DeleteItem without
        /// the deadlock wrapper, and returns the number that failed.
        /// </summary>
        internal static int DeleteSchedules(ICollection<Guid> schedules, bool throwOnFailure)
        {
            if (schedules == null || schedules.Count <= 0) return 0;
            using (var m = EventLog.MeasureOperation(EventLog.SEVERITY_INFORMATION, "Deleting task schedules", LogCategory, "DeleteSchedules"))
            {
                if (m != null && m.IsProfiling)
                    m.AttachProfilerParameter("count", schedules.Count);
                // prepare feedback helpers
                var fc = m == null ? null : new FetchCounter { Total = schedules.Count, NoNames = true, ShowETA = true, ShowPCT = true };
                try
                {
                    if (fc != null) m.AttachCompletionParameters(fc);
                    var stop = new TimeoutCheck(5/*sec*/ * TimeSpan.TicksPerSecond);

                    int deleted = 0, failed = 0;
                    try
                    {
                        foreach (var item in schedules)
                        {
                            if (fc != null) fc.NextApplicable();
                            if (m != null) m.ReportProgress(EventLog.SEVERITY_PROFILE, fc, stop, item);
                            try
                            {
                                Item.DeleteItem(item);
                                ++deleted;
                            }
                            catch (System.Threading.ThreadAbortException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                ++failed;
                                if (throwOnFailure) throw;
                                EventLog.ReportException("Failed to delete task schedule: " + item, ex);
                            }
                        }
                        // Returns failures, not successes, which Delete relies on when deciding
                        // whether to report.
                        return failed;
                    }
                    finally
                    {
                        if (m != null)
                        {
                            m.AttachResult("deleted", deleted);
                            m.AttachResult("failed", failed);
                        }
                    }
                }
                finally
                {
                    // dispose feedback helpers
                    if (fc != null) fc.Dispose();
                }
            }
        }

        /// <summary>
        /// For exactly one instance, tries to name its task and start time; a missing instance or
        /// any lookup error falls back to the count question, such as Delete the 3 selected
        /// instance(s)?.
        /// </summary>
        private static void WriteInstancesResponse(ICollection<Guid> instances, TextWriter sw)
        {
            bool writeCount = true;
            if (instances.Count == 1)
            {
                try
                {
                    // The loop only takes the single element of the collection; both ways out use
                    // break.
                    foreach (var guid in instances)
                    {
                        if (!TaskExecutionInstance.InstanceExists(new TaskInstanceGuid(guid)))
                            break;
                        var instance = TaskExecutionInstance.GetTaskInstance(new TaskInstanceGuid(guid));
                        // The task name comes from the task version the instance ran, cast to
                        // IItem for its Name.
                        var task = (IBaseTask)VersionItem.GetVersion((ItemVersionGuid)instance.TaskVersionGuid);
                        sw.Write(_rm.GetString("oneinstanceonly") ?? "Delete the {0} instance with the start time of {1}?", ((IItem)task).Name, instance.StartTime);
                        writeCount = false;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Logged only at warning level, since the count question is still written
                    // afterwards.
                    EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to retrieve instance info: " + instances.First(), ex);
                }
            }
            if (writeCount)
                sw.Write(_rm.GetString("instancesonly") ?? "Delete the {0} selected instance(s)?", instances.Count);
        }

        /// <summary>
        /// Follows the same pattern as WriteInstancesResponse for schedules; with one schedule, a
        /// lookup error is logged as a warning and the count question is written instead.
        /// </summary>
        private static void WriteSchedulesResponse(ICollection<Guid> schedules, TextWriter sw)
        {
            bool writeCount = true;
            if (schedules.Count == 1)
            {
                try
                {
                    foreach (var guid in schedules)
                    {
                        // A schedule that refers to a shared schedule is described by the shared
                        // schedule's name and next occurrence instead of its own.
                        var schedule = Item.GetItem<IItemScheduling>(guid);
                        if (schedule.SharedScheduleGuid != Guid.Empty)
                            schedule = Item.GetItem<IItemScheduling>(schedule.SharedScheduleGuid);
                        sw.Write(_rm.GetString("onescheduleonly") ?? "Delete the {0} schedule that is scheduled to run next on {1}?", ((IItem)schedule).Name, TaskSchedule.GetNextOccurrence(schedule.ScheduleXml));
                        writeCount = false;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    EventLog.ReportException(EventLog.SEVERITY_WARNING, "Failed to retrieve schedule info: " + schedules.First(), ex);
                }
            }
            if (writeCount)
                sw.Write(_rm.GetString("schedulesonly") ?? "Delete the {0} selected schedule(s)?", schedules.Count);
        }
    }
}
