/*
 * Shows client task status in a grid. It builds on TaskStatusControl by supplying a provider that
 * summarises child instances and by adding its own columns. AddGridColumns first keeps the base
 * columns, then appends the end time, counts of child instances by outcome, dates, name, start
 * details, a computer count and a status cell shown as a bar or as text. ResetControl creates the
 * child controls before the base reset runs.
 */
using System;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.UI.DataProviders.SP3;
using IBaseTask = Brareza.TaskManagement.IBaseTask;

namespace Brareza.TaskManagement.UI.TaskControls.SP3
{
	[System.Runtime.InteropServices.Guid("acc5ee1a-bd1a-440d-a12c-2af133c4705e")]
	public class ClientTaskStatusControl : TaskStatusControl
	{
		/// <summary>
		/// Resource manager keyed to this type; it supplies most of the column headings.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ClientTaskStatusControl));
	
		/// <summary>
		/// Overrides the base data provider
		/// </summary>
		protected override IGridDataTableProvider GetDataProvider()
		{
			// Rows come from the task item's guid rather than from Task.Guid.
			return new TaskInstanceWithChildrenSummaryGridDataProvider(TaskItemGuid);
		}

		public override void ResetControl(IBaseTask task)
		{
			// Builds the child controls first, so they exist when the base reset uses them.
			EnsureChildControls();
			base.ResetControl(task);
		}

        protected override void AddGridColumns()
        {
            base.AddGridColumns();

            string dataTemplate = DefaultDataTemplate;
            
            // This column has an empty heading and an empty template.
            Options.AddColumn(string.Empty, "TaskVersionGuid", string.Empty, 150, false, false, false);

            // We add here our Client-Task specific columns:
            Options.AddColumn(_rm.GetString("endtime"),"EndTime", string.Format(dataTemplate,"EndTimeText"), 100, false , false, false);
            Options.AddColumn(_rm.GetString("completedSuccess"),"ChildInstancesSucceeded",string.Empty, 90, false, false, false);
            // This heading comes from the inherited Resources; the other headings come from _rm.
            Options.AddColumn(Resources.GetString("replicated"),"ChildInstancesReplicated", string.Empty, 90, false, false, false);
            Options.AddColumn(_rm.GetString("completedFailed"),"ChildInstancesFailed",string.Empty, 90, false, false, false);
            Options.AddColumn(_rm.GetString("running"),"ChildInstancesStarted",string.Empty, 90, false, false, false);
            Options.AddColumn(_rm.GetString("queued"),"ChildInstancesNotStarted",string.Empty, 90, false, false, false);
			Options.AddColumn(_rm.GetString("startDate"), "StartDate", string.Format(dataTemplate, "StartDateText"), 100, false, false, true);
			Options.AddColumn(_rm.GetString("endDate"), "EndDate", string.Format(dataTemplate, "EndDateText"), 100, false, false, true);

            string taskTemplate = string.Format(TwoIconAndTextTemplate, "StatusIcon", "Icon","Name");

            Options.AddColumn(_rm.GetString("taskdesc"), "Name", taskTemplate, 250, true, false, true);
            Options.AddColumn(_rm.GetString("starttime"), "StartTime", string.Format(dataTemplate,"StartTimeText"), 160,  true, false, false);
            Options.AddColumn(_rm.GetString("startedby"),"ExecutedBy", string.Empty, 160, true, false, true);
            Options.AddColumn(_rm.GetString("computers"), "ChildInstancesTotal", string.Empty, 75, true, false, true);
            // The percent and status placeholders are passed in as literal text, so the bar
            // template keeps them as field placeholders.
            string statusBarTemplate = string.Format(StatusBar.GetHtmlTemplate(), "{PercentSucceeded}", "{PercentFailed}", "{PercentReplicated}", "{PercentOther}", "{StatusText}");
            // Format turns doubled braces into single ones, so "{{StatusText}}" becomes
            // "{StatusText}". Meanwhile {0} takes the status bar HTML.
            string statusTemplate = string.Format(@"<div class=""AGridText"" style=""display: {{StatusBarDisplay}}"">{0}</div><div class=""AGridText"" style=""display: {{StatusTextDisplay}}""><nobr>{{StatusText}}</nobr></div>", statusBarTemplate);

            Options.AddColumn(_rm.GetString("status"), "StatusText", statusTemplate , 250, true, false, true);
            Options.AddColumn(string.Empty, "IsSchedule", "{IsSchedule}", 5, false, true, false);

            // Sorts on StartTime in descending order, so the latest start comes first.
            Options.SortColumn = "StartTime";
            Options.SortAscending = false;
		}
	}
}
