using System;
using System.Data;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.UI;

namespace Brareza.TaskManagement.Data
{
    /// <summary>
    /// Provides data about task instances.
    /// </summary>
    /// <remarks>
    /// This can't be internal because it is used in the code generated for reports and ULL.
    /// </remarks>
    public static class TaskSummaryData
    {
        #region Methods
        /// <summary>
        /// Gets a list of task instances by a given task guid.
        /// </summary>
        /// <param name="taskGuid">The task guid.</param>
        /// <returns>A list of task instances.</returns>
        public static DataTable GetRawInstanceData(NSItemGuid taskGuid)
        {
            return DataAccessLayer<Brareza.TaskManagement.DAL.TaskSummaryData>.Instance.GetSummariesForTask(taskGuid.Guid);
        }


        /// <summary>
        /// Gets a list of task instances by a given task guid.
        /// </summary>
        /// <param name="taskGuid">The task guid.</param>
        /// <returns>A list of task instances.</returns>
        public static DataTable GetRawInstanceDataWithChildren(NSItemGuid taskGuid)
        {
            return DataAccessLayer<Brareza.TaskManagement.DAL.TaskSummaryData>.Instance.GetSummariesForTaskWithChildren(taskGuid.Guid);
        }

        /// <summary>
        /// Gets a list of non-repeating task instances by a given task guid.
        /// </summary>
        /// <param name="taskGuid">The task guid.</param>
        /// <returns>A list of non-repeating task instances.</returns>
        public static DataTable GetInstanceDataWithSchedules(NSItemGuid taskGuid)
        {
            using (var profiler = CodeProfiler.StartProfiling("TaskSummaryData", "GetInstanceDataWithSchedules"))
            {
                DataTable dataTable = DataAccessLayer<Brareza.TaskManagement.DAL.TaskSummaryData>.Instance.GetSummariesForTask(taskGuid.Guid);
                Set<Guid> schedules = TaskStatusData.GetSchedulesForTask(taskGuid.Guid);
                AddSchedulesToTaskInstances(dataTable, schedules);
                return dataTable;
            }
        }

        /// <summary>
        /// Same as GetInstanceDataWithSchedules but over the summaries that include child instance
        /// counts.
        /// </summary>
        public static DataTable GetInstanceDataWithChildrenAndSchedules(NSItemGuid taskGuid)
        {
            using (var profiler = CodeProfiler.StartProfiling("TaskSummaryData", "GetInstanceDataWithChildrenAndSchedules"))
            {
                DataTable dataTable = DataAccessLayer<Brareza.TaskManagement.DAL.TaskSummaryData>.Instance.GetSummariesForTaskWithChildren(taskGuid.Guid);
                Set<Guid> schedules = TaskStatusData.GetSchedulesForTask(taskGuid.Guid);
                AddSchedulesToTaskInstances(dataTable, schedules);
                return dataTable;
            }
        }

        /// <summary>
        /// Adds task schedules to a data table that contains task instances.
        /// </summary>
        /// <param name="dt">The data table that contains task instances.</param>
        /// <param name="schedules">A list of task instance guids that correspond to task schedules.</param>
        private static void AddSchedulesToTaskInstances(DataTable dt, System.Collections.Generic.ICollection<Guid> schedules)
        {
            // Adds the column to the caller's table; calling this twice on the same table fails
            // because the column already exists.
            DataColumn isSchedule = dt.Columns.Add("IsSchedule", typeof (bool));
            // Loading mode suspends notifications and constraint checks while rows are added; the
            // finally ensures they are restored even if a step throws.
            dt.BeginLoadData();
            try
            {
                foreach (DataRow row in dt.Rows)
                    row[isSchedule] = false;

                // Only the with-children summaries carry these columns, so zeroes are written only
                // when they exist.
                bool hasChildData = dt.Columns.Contains("ChildInstancesTotal");

                // Each schedule is handled separately: a schedule that fails to load or cast is
                // logged as a warning and skipped, and the rest are still added.
                foreach (Guid tisGuid in schedules)
                    try
                    {
                        DataRow row = dt.NewRow();

                        var schedule = (TaskSchedule) Item.GetItem(tisGuid);
                        row["IsSchedule"] = true;
                        row["TaskInstanceGuid"] = tisGuid;
                        row["Name"] = schedule.Name;
                        row["ExecutedBy"] = schedule.ExecutedBy;
                        // For a schedule the start time is its next planned firing, not a past run
                        // time.
                        row["StartTime"] = schedule.NextFire;

                        //the repeating schedules would correspond to masters which have child counts
                        //as opposed to non-repeating schedules which do not have any child taskinstances
                        //which need to be compensated for.
                        if (hasChildData)
                        {
                            row["ChildInstancesTotal"] = 0;
                            row["ChildInstancesSucceeded"] = 0;
                            row["ChildInstancesReplicated"] = 0;
                            row["ChildInstancesFailed"] = 0;
                            row["ChildInstancesStarted"] = 0;
                            row["ChildInstancesNotStarted"] = 0;
                        }

                        dt.Rows.Add(row);
                    }
                    catch (Exception ex)
                    {
                        EventLog.ReportException(EventLog.SEVERITY_WARNING, "Error adding schedule: " + tisGuid, ex);
                    }
            }
            finally
            {
                dt.EndLoadData();
            }
        }
        #endregion
    }
}
