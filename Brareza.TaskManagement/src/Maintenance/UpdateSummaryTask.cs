/*
 * Server task that copies task run summary rows from the data layer into two data classes, one
 * filled by task and one by resource. OnExecute runs the by-task copy first, then the by-resource
 * copy. It reports each row count as an output parameter and their sum as the result. Each copy
 * reads a DataTable, turns every row into a data class row and commits the batch through one batch
 * SQL connection. An empty table skips the lookup and commit and counts as zero.
 */
using System;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using Brareza.DotNetLib.Collections;
using Brareza.NS.ResourceManagement;
using Brareza.NS.ResourceManagement.Database;
using Brareza.NS.Configuration;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.TaskManagement.ServerTasks;
using Brareza.NS.Logging;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Attributes;
using Brareza.NS.DataAccessLayer;
using Brareza.TaskManagement.DAL;
using System.Data;
using Brareza.TaskManagement.UI.ParamControls;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Maintenance;

namespace Brareza.TaskManagement.Maintenance
{
    [Guid("9DED410E-68AC-42d5-A026-5E4709A3EEC1")]
    public class UpdateSummaryTask : BaseServerTask, IItemPresentation
    {
        protected virtual int UpdateSummaryByTask()
        {
            // Fill Task Table
            int count = 0;
            // Column names are read by the row indexer below, so the table must contain every one
            // of them.
            DataTable SummaryTables = DataAccessLayer<DAL.TaskSummaryData>.Instance.SelectTaskRunSummaryByTask();
            if (SummaryTables.Rows.Count != 0)
            {

                DataClass classByTask = (DataClass)Item.GetItem(new Guid("4563c5ad-dd97-4a50-99d6-579035bd55a6"));
                DataClassRowCollection rowsByTask = new DataClassRowCollection(classByTask);
                Guid resourceGuid = Brareza.NS.Configuration.Core.NSResourceGuid;
                // All by-task rows hang off the single resource from Core.NSResourceGuid, added
                // once before the loop.
                rowsByTask.AddResource(resourceGuid, false);
                // iterate through the rows in the ds and populate the datatable
                foreach (DataRow row in SummaryTables.Rows)
                {
                    rowsByTask.SetColumn("c1", row["TaskInstanceGuid"].ToString());
                    rowsByTask.SetColumn("c2", row["TaskItemGuid"].ToString());
                    rowsByTask.SetColumn("c3", row["Name"].ToString());
                    // Invariant culture with escaped colons always separates hours, minutes and
                    // seconds with a literal colon, and the milliseconds follow a dot. The cast
                    // expects a non-null DateTime value.
                    rowsByTask.SetColumn("c4", ((DateTime)row["StartTime"]).ToString("yyyy-MM-dd HH\\:mm\\:ss.fff", System.Globalization.CultureInfo.InvariantCulture));	//hack to escape the second ':' symbol
                    rowsByTask.SetColumn("c5", ((DateTime)row["EndTime"]).ToString("yyyy-MM-dd HH\\:mm\\:ss.fff", System.Globalization.CultureInfo.InvariantCulture));		//hack to escape the second ':' symbol
                    rowsByTask.SetColumn("c6", row["ExecutedBy"].ToString());
                    rowsByTask.SetColumn("c7", row["InstanceStatus"].ToString());
                    // Null child instance counts are stored as "0" instead of empty text.
                    rowsByTask.SetColumn("c8", !row.IsNull("ChildInstancesTotal") ? row["ChildInstancesTotal"].ToString() : "0");
                    rowsByTask.SetColumn("c9", !row.IsNull("ChildInstancesFailed") ? row["ChildInstancesFailed"].ToString() : "0");
                    rowsByTask.AddRow();
                }
                using (IDataLoaderConnection conn = new BatchSqlClientConnection())
                {
                    // All queued rows are written in one commit after the loop, and the connection
                    // is then disposed.
                    rowsByTask.CommitData(conn);
                }
                // The reported count is the number of source rows read, not a figure returned by
                // the commit.
                count = SummaryTables.Rows.Count;
            }
            return count;
        }
        protected virtual int UpdateSummaryByResource()
        {
            // Fill Resource Table
            int count = 0;
            DataTable SummaryTables = DataAccessLayer<DAL.TaskSummaryData>.Instance.SelectTaskRunSummaryByResource();
            if (SummaryTables.Rows.Count != 0)
            {

                DataClass classByResource = (DataClass)Item.GetItem(new Guid("7aec2008-e013-41ea-a01d-dbfd41244055"));
                DataClassRowCollection rowsByResource = new DataClassRowCollection(classByResource);
                // iterate through the rows in the ds and populate the datatable
                foreach (DataRow row in SummaryTables.Rows)
                {
                    // Each row names its own resource, so the resource is added per row before its
                    // columns. A value that isn't a GUID string makes the Guid constructor throw
                    // FormatException.
                    Guid resourceGuid = new Guid(row["ResourceGuid"].ToString());
                    rowsByResource.AddResource(resourceGuid, false);
                    rowsByResource.SetColumn("c1", row["TaskInstanceGuid"].ToString());
                    rowsByResource.SetColumn("c2", row["TaskItemGuid"].ToString());
                    // This class gets only c1, c2, c4, c5 and c7; the name, executor and child
                    // count columns of the by-task class are not set.
                    rowsByResource.SetColumn("c4", Convert.ToDateTime(row["StartTime"]).ToString("yyyy-MM-dd HH\\:mm\\:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                    rowsByResource.SetColumn("c5", Convert.ToDateTime(row["EndTime"]).ToString("yyyy-MM-dd HH\\:mm\\:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                    rowsByResource.SetColumn("c7", row["InstanceStatus"].ToString());
                    rowsByResource.AddRow();
                }
                using (IDataLoaderConnection conn = new BatchSqlClientConnection())
                {
                    rowsByResource.CommitData(conn);
                }
                count = SummaryTables.Rows.Count;
            }
            return count;
        }
        protected override Brareza.TaskManagement.Data.ITaskExecutionInstance CreateNewExecutionInstanceObject()
        {
            // Failed runs of this task take their progress text from UpdateSummaryTaskInstance.
            return new UpdateSummaryTaskInstance();
        }

        protected override void OnGetOutputProperties(TaskPropertyInfoCollection outputProps)
        {
            base.OnGetOutputProperties(outputProps);

            //Setting up output parameters
            TaskPropertyInfo outputPropTasksByTask = new TaskPropertyInfo(
                "TaskSummaryByTaskRows",
                NumberDisplayType.DisplayTypeItemGuid,
                new PresentationAttribute(
                    new Guid("C1251199-6AA5-47d2-BD5D-A70FF0FE6E57"),
                    typeof(TextPresentationWebCtrl).GUID)
            );

            TaskPropertyInfo outputPropTasksByResource = new TaskPropertyInfo(
                "TaskSummaryByResourceRows",
                NumberDisplayType.DisplayTypeItemGuid,
                new PresentationAttribute(new Guid("9C095760-0E88-4e52-A8F1-C9D7C1E00040"),
                    typeof(TextPresentationWebCtrl).GUID)
            );

            // These names must match the keys OnExecute adds to its output parameters; both are
            // numbers shown through the text presentation control.
            outputProps.Add(outputPropTasksByTask);
            outputProps.Add(outputPropTasksByResource);

        }
        protected override ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
        {
            ParameterValueCollection outputParams = new ParameterValueCollection();
            int countOfTasks = UpdateSummaryByTask();
            int countofResources = UpdateSummaryByResource();
            outputParams.Add("TaskSummaryByTaskRows", countOfTasks);
            outputParams.Add("TaskSummaryByResourceRows", countofResources);
            // The result is the total of both counts; for example, 12 task rows and 40 resource
            // rows give outputs of 12 and 40 and a result of 52.
            return ExecutionResult.Completed((countofResources + countOfTasks), true, outputParams);
        }
        protected override string OnGetTreeNodeImage(Brareza.NS.ItemManagement.TreeNodeImage treeNodeImage)
        {
            return "/Brareza/TaskManagement/images/16x16/uninstall.gif";
        }
        public override TaskTypeItemGuid TaskTypeItem
        {
            get
            {
                return new TaskTypeItemGuid("CE337692-A8EB-49d1-9B06-424AC399D459");
            }
        }

        public override TaskEditControlClassGuid TaskEditControl
        {
            get
            {
                // Resolved from the edit control's Guid attribute.
                return new TaskEditControlClassGuid(typeof(UpdateSummaryTaskEditControl).GUID);
            }
        }
    }
}
