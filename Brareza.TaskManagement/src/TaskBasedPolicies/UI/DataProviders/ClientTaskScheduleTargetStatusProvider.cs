/*
 * Specialises the policy target status provider for client side task schedule policies by
 * overriding the grid factories and column layouts that the base GetDataForView dispatches to. The
 * applied-by and users-and-computers views get the client side table providers. The tasks-run view
 * keeps the base table provider and only gains an end time column. Both status columns render a
 * status bar whose text slot is bound to ShortStatusText. The users-and-computers layout also
 * binds KeyGuid to the resource guid and adds a drilldown column.
 */
using System;
using System.Data;
using System.Web;

using EventLog = Brareza.NS.Logging.EventLog;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.TaskBasedPolicies.Data;

namespace Brareza.TaskManagement.TaskBasedPolicies.UI.DataProviders
{
    [System.Runtime.InteropServices.Guid("d5ae95a6-d78c-4da8-a9ce-5b7ebd012190")]
    public class ClientTaskScheduleTargetStatusProvider : TaskBasedPolicyTargetStatusProvider 
    {
        public ClientTaskScheduleTargetStatusProvider(Guid policyGuid) : base(policyGuid)
        {
        }
        protected override IPolicyTargetGridDataTableProvider CreateAppliedByGridProvider()
        {
            return new ClientSideTaskScheduleStatusAppliedByGridDataProvider(m_policyGuid);
        }
		protected override void SetupAppliedByGridColumns(BrarezaGridControlOptions options)
		{
			options.AddColumn(string.Empty, "KeyGuid", "{KeyGuid}", 5, false,true,false);
			options.AddColumn(string.Empty, "DrilldownUrl", "{DrilldownUrl}", 5, false, true, false);
			options.AddColumn(m_rm.GetString("user"), "UserName", string.Format(TwoIconAndTextTemplate, "StatusIcon", "Icon", "UserName"), 200, true, false, true);
			options.AddColumn(m_rm.GetString("computers"), "Computers", string.Empty, 75, true, false, false);
			// The fifth argument is true here, where the base applied-by layout passes false for
			// TasksRun.
			options.AddColumn(m_rm.GetString("tasksRun"), "TasksRun", string.Empty, 75, true, false, false);
			options.AddColumn(m_rm.GetString("lastModified"), "ModifiedDate", string.Format(DefaultDataTemplate, "ModifiedDateText"), 140, true, false, false);

			// The string[] is passed as string.Format's params object array through array
			// covariance, so its five entries fill placeholders 0 to 4 of the status bar template.
			string statusBar = string.Format(Brareza.TaskManagement.UI.TaskControls.StatusBar.GetHtmlTemplate(),
							  new string[] 
							  {
								  "{PercentSucceeded}",
								  "{PercentFailed}", 
								  "{PercentReplicated}", 
								  "{PercentOther}", 
								  "{ShortStatusText}" } );

			string template = string.Format( "<div class=\"AGridText\">{0}</div>", statusBar );

			options.AddColumn(m_rm.GetString("status"), "ShortStatusText", template, 240, true, false, false );
		}

		protected override void SetupTasksRunColumns(BrarezaGridControlOptions options)
		{
			base.SetupTasksRunColumns (options);
			// With the base's seven columns, Count-1 is 6, so EndTime is inserted just before the
			// last one, StatusText, instead of being appended after it.
			options.Columns.Insert( options.Columns.Count-1, new BrarezaGridColumn( m_rm.GetString("endTime"), "EndTime", string.Format(DefaultDataTemplate, "EndTimeText"), 160, true, false, false));
		}

		protected override IPolicyTargetGridDataTableProvider CreateUsersAndComputersGridProvider()
		{
			return new ClientSideTaskScheduleUsersAndComputersGridDataTableProvider(m_policyGuid);
		}

        protected override void SetupUsersAndComputersColumns(BrarezaGridControlOptions options)
        {
			// KeyGuid takes its value from the row's ResourceGuid field rather than from a KeyGuid
			// field.
			options.AddColumn(string.Empty, "KeyGuid", "{ResourceGuid}", 5, false, true, false);
            options.AddColumn(string.Empty, "DrilldownUrl", "{DrilldownUrl}", 5, false, true, false);
			options.AddColumn( string.Empty, "ResourceGuid", string.Empty, 10, false, true, false);
			options.AddColumn( string.Empty, "TargetGuid", string.Empty, 10, false, true, false);
			options.AddColumn(m_rm.GetString("resourceType"), "ResourceTypeText", string.Empty, 110, false, false, true);
			options.AddColumn(m_rm.GetString("name"), "Name", string.Format(TwoIconAndTextTemplate, "StatusIcon", "Icon", "Name"), 200, true, false, true);
            options.AddColumn(m_rm.GetString("addedBy"), "UserName", string.Empty, 150, true, false, true);
			options.AddColumn(m_rm.GetString("tasksRun"), "TasksRun", string.Empty, 75, true, false, false );

			string statusBar = string.Format(Brareza.TaskManagement.UI.TaskControls.StatusBar.GetHtmlTemplate(),
							  new string[] 
							  {
								  "{PercentSucceeded}",
								  "{PercentFailed}", 
								  "{PercentReplicated}", 
								  "{PercentOther}", 
								  "{ShortStatusText}" } );

			string template = string.Format( "<div class=\"AGridText\">{0}</div>", statusBar );

			options.AddColumn(m_rm.GetString("status"), "ShortStatusText", template, 240, true, false, false );
		}
	}
}
