/*
 * Scheduled maintenance task that trims task instance data in the database. OnExecute lets one run
 * proceed at a time through a static lock. Inside an admin database context it removes orphaned
 * rows, then excess child and parent instance data, then optionally parent data older than a day
 * threshold, then excess summaries, adding up the rows deleted. Every deletion goes through
 * DoDeleteRows, which repeats a data access call in chunks of CleanupMaxChunk rows until a chunk
 * comes back short. The keep limits are properties saved to and loaded from the version XML, while
 * orphan deletion, vigorous counting and chunk size come from settings.
 */
using System;
using System.Globalization;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.UI.WebControls;
using System.Xml;

using Brareza.Common;
using Brareza.Common.Threading;
using Brareza.Database;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.IO;
using Brareza.DotNetLib.Security;
using Brareza.DotNetLib.Xml;
using Brareza.Diagnostics.Utility;
using Brareza.NS;
using static Brareza.NS.Configuration.Core;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Scheduling;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.Profiling.Threading;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.ServerTasks;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.TaskManagement.UI.ParamControls;
using Brareza.TaskManagement.UI.TaskControls;

namespace Brareza.TaskManagement.Maintenance
{
    [System.Runtime.InteropServices.Guid("d978b974-d802-40ad-992d-462575e900d3")]
    public class CleanupTaskDataTask : CleanupTaskBase
    {
        /// <summary>
        /// Runs the create statement in its constructor and the delete statement on Dispose; a
        /// failed delete is logged, not thrown, so it cannot replace the result or exception of the
        /// work inside the using block.
        /// </summary>
        private sealed class TempTable : IDisposable
        {
            private readonly string _delete;

            public TempTable(string create, string delete)
            {
                DatabaseAbilities.ExecuteNonQuery(create);
                _delete = delete;
            }

            public void Dispose()
            {
                try
                {
                    DatabaseAbilities.ExecuteNonQuery(_delete);
                }
                catch (Exception message)
                {
                    EventLog.ReportException("Failed to delete temporary table.", message);
                }
            }
        }

        private const string LogCategory = "CleanupTaskDataTask";

        /// <summary>
        /// Static, so it is shared by every instance of this task type; OnExecute only tries it and
        /// never waits.
        /// </summary>
        private static readonly object CleanUpTaskTriggerLock = new object();

        /// <summary>
        /// Defaults to true and is saved and loaded as OnDemandTaskCleanup in the version XML.
        /// </summary>
        private bool _mOnDemandTaskCleanup = true;

        public int MaxWorkingTaskInstances { get; set; }

        public int InstancesSummaryThreshold { get; set; }

        /// <summary>
        /// Zero or less turns off the age limit; only a positive value adds the date threshold and
        /// the extra parent-data pass in OnExecute. Loading XML that has a cleanupTask element but
        /// no such child sets it to -7.
        /// </summary>
        internal int MinWorkingTaskInstanceDays { get; set; }

        public override TaskTypeItemGuid TaskTypeItem => new TaskTypeItemGuid("f3482a94-0b15-4d72-86ac-e6f7f015e3a1");

        public override TaskEditControlClassGuid TaskEditControl => new TaskEditControlClassGuid(typeof(CleanupTaskDataTaskEditControl).GUID);

        public bool MOnDemandTaskCleanup
        {
            get
            {
                return _mOnDemandTaskCleanup;
            }
            set
            {
                _mOnDemandTaskCleanup = value;
            }
        }

        /// <summary>
        /// Read from settings on each access, defaulting to true; when false, CleanupOrphans does
        /// nothing unless forced.
        /// </summary>
        internal static bool IsDeletingOrphans
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return Settings.GetBool("DeleteTaskInstanceOrphans", true);
            }
        }

        /// <summary>
        /// Passed to GetPopulationFirst when counting the cleanup population; defaults to false.
        /// </summary>
        internal static bool IsVigorousCleanup
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return Settings.GetBool("VigorousTaskInstanceCleanup", false);
            }
        }

        /// <summary>
        /// Rows requested per delete call in DoDeleteRows; a call returning fewer ends the loop for
        /// that kind of data.
        /// </summary>
        internal static int CleanupMaxChunk
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return Settings.GetInt("TaskInstanceCleanupMaxChunk", 100, 1000000, 10000);
            }
        }

        /// <summary>
        /// Both limits start at 200000 rows; MinWorkingTaskInstanceDays starts at 0, so no age
        /// limit applies until XML sets one.
        /// </summary>
        public CleanupTaskDataTask()
        {
            InstancesSummaryThreshold = 200000;
            MaxWorkingTaskInstances = 200000;
        }

        /// <summary>
        /// Numbers are written with the invariant culture so the XML reads back the same whatever
        /// the server locale.
        /// </summary>
        protected override void OnToVersionXml(XmlTextWriter xmlBuilder)
        {
            base.OnToVersionXml(xmlBuilder);
            using (new ElementWriter(xmlBuilder, "cleanupTask"))
            {
                xmlBuilder.WriteElementString("maxWorkingTaskInstances", MaxWorkingTaskInstances.ToString(CultureInfo.InvariantCulture));
                xmlBuilder.WriteElementString("InstancesSummaryThreshold", InstancesSummaryThreshold.ToString(CultureInfo.InvariantCulture));
                xmlBuilder.WriteElementString("OnDemandTaskCleanup", MOnDemandTaskCleanup.ToString(CultureInfo.InvariantCulture));
                xmlBuilder.WriteElementString("minWorkingTaskInstanceDays", MinWorkingTaskInstanceDays.ToString(NumberFormatInfo.InvariantInfo));
            }
        }

        protected override void OnFromVersionXml(XmlNode itemNode)
        {
            base.OnFromVersionXml(itemNode);
            // Without a cleanupTask element all four properties keep their current values; with
            // one, a missing child keeps the current value, except minWorkingTaskInstanceDays,
            // which falls back to -7.
            XmlNode xmlNode = itemNode.SelectSingleNode("cleanupTask");
            if (xmlNode != null)
            {
                MaxWorkingTaskInstances = XmlHelper.GetChildInt(xmlNode, "maxWorkingTaskInstances", MaxWorkingTaskInstances);
                InstancesSummaryThreshold = XmlHelper.GetChildInt(xmlNode, "InstancesSummaryThreshold", InstancesSummaryThreshold);
                MOnDemandTaskCleanup = XmlHelper.GetChildBool(xmlNode, "OnDemandTaskCleanup", MOnDemandTaskCleanup);
                MinWorkingTaskInstanceDays = XmlHelper.GetChildInt(xmlNode, "minWorkingTaskInstanceDays", -7);
            }
        }

        protected override ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
        {
            bool lockTaken = false;
            try
            {
                // TryEnter without a timeout returns at once; lockTaken tells the finally block
                // whether it must release the lock.
                Monitor.TryEnter(CleanUpTaskTriggerLock, ref lockTaken);
                if (!lockTaken)
                {
                    EventLog.ReportInfo("Another instance of cleanup task is active, will exit.");
                    // A concurrent second run reports completion with zero rows instead of waiting
                    // or failing.
                    return Completed(0);
                }
                EventLog.ReportInfo($"Settings for cleanup task: keep instances={MaxWorkingTaskInstances}, keep summaries={InstancesSummaryThreshold}" + ((MinWorkingTaskInstanceDays > 0) ? $", minimum days to keep instances/summaries={MinWorkingTaskInstanceDays}" : null), "CleanupTaskDataTask");
                using (DatabaseContext<AdminDatabaseContext>.GetContext())
                {
                    // Orphans go first, and only when the DeleteTaskInstanceOrphans setting allows
                    // it, because force is false here.
                    int num = CleanupOrphans(instance, false);
                    // The temporary table exists across all the deletion passes below and is
                    // dropped when they finish or throw.
                    using (new TempTable("create table #taskInstancesToDelete ( TaskInstanceGuid uniqueidentifier )", "drop table #taskInstancesToDelete"))
                    {
                        string arg = null;
                        // Example: with MinWorkingTaskInstanceDays 30 the threshold is the current
                        // local time minus 30 days, and each message gains ", older than" and that
                        // date; at 0 or below the threshold is null and the suffix is empty.
                        DateTime? minDateThreshold = ((MinWorkingTaskInstanceDays > 0) ? new DateTime?(DateTime.Now.AddDays(-MinWorkingTaskInstanceDays)) : ((DateTime?)null));
                        if (minDateThreshold.HasValue)
                        {
                            arg = ", older than " + minDateThreshold;
                        }
                        // The second argument selects child (1) or parent (2) instance data; both
                        // passes use the same keep limit, MaxWorkingTaskInstances.
                        num += DoDeleteRows(instance, "Deleting excessive child instance data" + arg, "CleanupTaskData", (int m) => DataAccessLayer<Brareza.TaskManagement.DAL.Maintenance>.Instance.tmDeleteExcessWorkingTaskInstances(MaxWorkingTaskInstances, 1, m, minDateThreshold), CleanupMaxChunk);
                        num += DoDeleteRows(instance, "Deleting excessive parent instance data" + arg, "CleanupTaskData", (int m) => DataAccessLayer<Brareza.TaskManagement.DAL.Maintenance>.Instance.tmDeleteExcessWorkingTaskInstances(MaxWorkingTaskInstances, 2, m, minDateThreshold), CleanupMaxChunk);
                        if (MinWorkingTaskInstanceDays > 0)
                        {
                            // Passes a keep limit of 0 instead of MaxWorkingTaskInstances and runs
                            // only when an age threshold exists.
                            num += DoDeleteRows(instance, "Deleting parent instance data" + arg, "CleanupTaskData", (int m) => DataAccessLayer<Brareza.TaskManagement.DAL.Maintenance>.Instance.tmDeleteExcessWorkingTaskInstances(0L, 2, m, minDateThreshold), CleanupMaxChunk);
                        }
                        num += DoDeleteRows(instance, "Deleting excessive summary data" + arg, "CleanupTaskData", (int m) => DataAccessLayer<Brareza.TaskManagement.DAL.Maintenance>.Instance.tmDeleteExcessTaskSummaries(InstancesSummaryThreshold, true, m, minDateThreshold), CleanupMaxChunk);
                    }
                    // The total covers the rows reported by every pass, orphans included, and
                    // becomes the ExcessWorkingDataRows output.
                    return Completed(num);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(CleanUpTaskTriggerLock);
                }
            }
        }

        /// <summary>
        /// Calls delete with maxChunk over and over, treating a negative count as 0, and returns
        /// the counter's Applicable total. A count below maxChunk means no full chunk was left and
        /// ends the loop; after a full chunk it checks for shutdown or a stopped task and throws
        /// TaskStoppedException. Example: with maxChunk 10000, returns of 10000, 10000 and 3500
        /// make three calls, the third ending the loop. No more than maxRounds calls are made, even
        /// if rows remain.
        /// </summary>
        private static int DoDeleteRows(IServerTaskExecutionInstance instance, string message, string profilerSubCategory, Func<int, int> delete, int maxChunk = 10000, int maxRounds = 10000)
        {
            using (EventLog.IMeasureOperation eLAMeter = EventLog.MeasureOperation(EventLog.SEVERITY_VERBOSE, message, "CleanupTaskDataTask", profilerSubCategory))
            {
                using (FetchCounter fetchCounter = new FetchCounter
                {
                    TotalName = null,
                    ApplicableName = "deleted",
                    ShowELA = false,
                    ShowSpeed = true
                })
                {
                    // Passed only to progress reporting, which happens only while profiling is on.
                    using (TimeoutCheck timeoutCheck = new TimeoutCheck(TimeSpan.FromSeconds(5.0), false))
                    {
                        eLAMeter.AttachCompletionParameters(fetchCounter);
                        for (int i = 0; i < maxRounds; i++)
                        {
                            int num = Math.Max(0, delete(maxChunk));
                            fetchCounter.Next(num);
                            if (num < maxChunk)
                            {
                                break;
                            }
                            // Checked only after a full chunk, so a stop request takes effect
                            // between chunks, never inside one.
                            if (ProfilingPerformance.IsShuttingDown || instance.IsStopped())
                            {
                                throw new TaskStoppedException();
                            }
                            if (EventLog.IsProfile)
                            {
                                eLAMeter.ReportProgress(EventLog.SEVERITY_PROFILE, fetchCounter, timeoutCheck, num);
                            }
                        }
                        return (int)fetchCounter.Applicable;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the row count of the first population entry from the data layer, using the
        /// vigorous setting. It returns 0 when no entry comes back or the query throws; the
        /// exception is logged, not passed on.
        /// </summary>
        internal static int GetCleanupPopulation()
        {
            using (EventLog.IMeasureOperationTime eLAMeter = EventLog.MeasureOperationTime(EventLog.SEVERITY_PROFILE, "Loaded population", typeof(CleanupTaskDataTask).Name, 0))
            {
                try
                {
                    TaskPopulation populationFirst = DataAccessLayer<TaskManagementDal>.Instance.GetPopulationFirst(IsVigorousCleanup);
                    // Both may be null here; only when neither is does the table name and row
                    // count get attached to the measurement.
                    if (eLAMeter != null && populationFirst != null)
                    {
                        eLAMeter.AttachCompletionParameters('[' + populationFirst.Table + "]=" + populationFirst.Rows);
                    }
                    return populationFirst?.Rows ?? 0;
                }
                catch (Exception message)
                {
                    EventLog.ReportException("Unable to retrieve task instance count.", message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Runs four orphan passes in order, task instances, parents, output property values and
        /// result summaries, and returns their total. force skips the DeleteTaskInstanceOrphans
        /// setting; OnExecute passes false.
        /// </summary>
        internal static int CleanupOrphans(IServerTaskExecutionInstance instance, bool force)
        {
            if (!force && !IsDeletingOrphans)
            {
                return 0;
            }
            int num = DoDeleteRows(instance, "Deleting orphaned task instances", "CleanupOrphans.TaskInstances", (int m) => DataAccessLayer<Brareza.TaskManagement.DAL.Maintenance>.Instance.tmDeleteOrphanedTaskInstances(m), CleanupMaxChunk);
            num += DoDeleteRows(instance, "Deleting orphaned task parents", "CleanupOrphans.TaskInstanceParents", (int m) => DataAccessLayer<Brareza.TaskManagement.DAL.Maintenance>.Instance.tmDeleteOrphanedTaskInstanceParents(m), CleanupMaxChunk);
            num += DoDeleteRows(instance, "Deleting orphaned task output properties", "CleanupOrphans.TaskOutputProperties", (int m) => DataAccessLayer<Brareza.TaskManagement.DAL.Maintenance>.Instance.tmDeleteOrphanedTaskOutputPropertyValue(m), CleanupMaxChunk);
            return num + DoDeleteRows(instance, "Deleting orphaned task result summaries", "CleanupOrphans.TaskResultSummaries", (int m) => DataAccessLayer<Brareza.TaskManagement.DAL.Maintenance>.Instance.tmDeleteOrphanedTaskInstanceResultSummaries(m), CleanupMaxChunk);
        }
    }
}
