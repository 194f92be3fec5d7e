using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.NS.Targeting;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.TaskBasedPolicies.Data
{
    // The status tables of a task based policy's targets: one row per target (applied by) or per target resource (users and computers), with the runs of the policy's task on them.
    public static class TaskBasedPolicyStatusData
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskBasedPolicyStatusData));

        public static DataTable GetAppliedByDataTable(Guid policyGuid, IResourceTargetList targets)
        {
            DataTable dt = NewTable("TargetGuid", "DrilldownUrl", "UserName", "StatusIcon", "Icon", "Computers", "TasksRun",
                "ModifiedDate", "ModifiedDateText", "PercentSucceeded", "PercentFailed", "PercentReplicated", "PercentOther", "StatusText", "ShortStatusText");
            dt.Columns["TargetGuid"].DataType = typeof(Guid);
            dt.Columns["ModifiedDate"].DataType = typeof(DateTime);
            foreach (TargetTaskInstanceData data in new TaskBasedPolicyTaskInstanceData(policyGuid, targets).TargetsTaskInstanceData)
            {
                DataRow dr = dt.NewRow();
                IResourceTarget target = data.Target;
                dr["TargetGuid"] = target.Guid;
                dr["DrilldownUrl"] = string.Empty;
                dr["UserName"] = OwnerName(target);
                IItemPresentation presentation = target as IItemPresentation;
                dr["Icon"] = presentation == null ? string.Empty : presentation.GetTreeNodeImage(TreeNodeImage.Default);
                dr["Computers"] = data.TargetResources.Count.ToString(CultureInfo.CurrentCulture);
                dr["TasksRun"] = data.TaskInstanceEntries.Count.ToString(CultureInfo.CurrentCulture);
                dr["ModifiedDate"] = target.ModifiedDate;
                dr["ModifiedDateText"] = target.ModifiedDate.ToLocalTime().ToString(CultureInfo.CurrentCulture);
                SetStatus(dr, data.TaskInstanceEntries.Select(entry => entry.Status).ToList());
                dt.Rows.Add(dr);
            }
            return dt;
        }

        public static DataTable GetUsersAndComputersTable(Guid policyGuid, IResourceTargetList targets)
        {
            DataTable dt = NewTable("ResourceGuid", "TargetGuid", "ResourceTypeText", "Name", "StatusIcon", "Icon", "Status", "TasksRun",
                "UserName", "DrilldownUrl", "PercentSucceeded", "PercentFailed", "PercentReplicated", "PercentOther", "StatusText", "ShortStatusText");
            dt.Columns["ResourceGuid"].DataType = typeof(Guid);
            dt.Columns["TargetGuid"].DataType = typeof(Guid);
            foreach (TargetTaskInstanceData data in new TaskBasedPolicyTaskInstanceData(policyGuid, targets).TargetsTaskInstanceData)
            {
                string owner = OwnerName(data.Target);
                foreach (TaskTargetDeviceEntry resource in data.TargetResources)
                {
                    List<TaskInstanceStatus> runs = data.TaskInstanceEntries.Where(entry => entry.ResourceGuid == resource.Guid.Guid).Select(entry => entry.Status).ToList();
                    DataRow dr = dt.NewRow();
                    dr["ResourceGuid"] = resource.Guid.Guid;
                    dr["TargetGuid"] = data.Target.Guid;
                    dr["ResourceTypeText"] = _rm.GetString(resource.IsComputerResource ? "computer" : "user");
                    dr["Name"] = resource.Name;
                    dr["Icon"] = string.Empty;
                    dr["TasksRun"] = runs.Count.ToString(CultureInfo.CurrentCulture);
                    dr["UserName"] = owner;
                    dr["DrilldownUrl"] = string.Empty;
                    SetStatus(dr, runs);
                    dr["Status"] = runs.Count == 0 ? _rm.GetString("notRun") : TaskExecutionInstance.GetInstanceStatusText(runs.Last());
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }

        public static DataTable GetClientSideTaskScheduleAppliedByDataTable(Guid policyGuid, IResourceTargetList targets)
        {
            return GetAppliedByDataTable(policyGuid, targets);
        }

        public static DataTable GetClientSideTaskScheduleUsersAndComputersTable(Guid policyGuid, IResourceTargetList targets)
        {
            return GetUsersAndComputersTable(policyGuid, targets);
        }

        private static DataTable NewTable(params string[] columns)
        {
            DataTable dt = new DataTable();
            foreach (string column in columns)
                dt.Columns.Add(column, typeof(string));
            return dt;
        }

        private static string OwnerName(IResourceTarget target)
        {
            var owned = target as Brareza.NS.StandardItems.Targeting.ResourceTarget;
            return owned == null || string.IsNullOrEmpty(owned.OwnerSID) ? string.Empty : SecurityTrusteeProvider.LookupNameFromSid(string.Empty, owned.OwnerSID);
        }

        // The share of runs that succeeded, failed, were replicated or are still going; the status icon is the one of the worst.
        private static void SetStatus(DataRow dr, ICollection<TaskInstanceStatus> runs)
        {
            int total = runs.Count;
            int succeeded = runs.Count(s => s == TaskInstanceStatus.Completed);
            int failed = runs.Count(s => s == TaskInstanceStatus.Failed);
            int replicated = runs.Count(s => s == TaskInstanceStatus.Replicated || s == TaskInstanceStatus.WaitingForReplication);
            int other = total - succeeded - failed - replicated;
            dr["PercentSucceeded"] = Percent(succeeded, total);
            dr["PercentFailed"] = Percent(failed, total);
            dr["PercentReplicated"] = Percent(replicated, total);
            dr["PercentOther"] = Percent(other, total);
            string text = string.Format(_rm.GetString("statusCounts"), succeeded, failed, replicated, other);
            dr["StatusText"] = text;
            dr["ShortStatusText"] = text;
            dr["StatusIcon"] = failed > 0 ? "/Brareza/TaskManagement/images/task-failure.gif"
                : other > 0 ? "/Brareza/TaskManagement/images/task-running.gif"
                : total > 0 ? "/Brareza/TaskManagement/images/task-success.gif"
                : "/Brareza/TaskManagement/images/task-pending.gif";
        }

        private static string Percent(int count, int total)
        {
            return (total == 0 ? 0 : count * 100 / total).ToString(CultureInfo.InvariantCulture);
        }
    }
}
