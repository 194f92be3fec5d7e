using System;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.UI.DataProviders.SP3;
using Brareza.TaskManagement.Common;



namespace Brareza.TaskManagement.UI.TaskControls.SP3
{
	[System.Runtime.InteropServices.Guid("c99d5878-fac8-4a5c-97cc-a0ce243f99f4")]
	public class ServerTaskStatusControl : TaskStatusControl
	{
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ServerTaskStatusControl));
	
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ServerTaskStatusControl"/> class.
		/// </summary>
        public ServerTaskStatusControl():base()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Overrides the base data provider
		/// </summary>
		protected override IGridDataTableProvider GetDataProvider()
		{
			// The provider is keyed on Task.Guid, so Task must already be set when the grid asks
			// for data.
			return new TaskInstanceSummaryGridDataProvider(new NSItemGuid(Task.Guid));
		}

		/// <summary>
		/// Creates the child controls.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
		}

		/// <summary>
		/// Get whether or not to show the "rerun" context menu option
		/// Server Tasks are not "rerunable"
		/// </summary>
		protected override bool ShowRerunContextMenu
		{
			get
			{
				// Always false: server runs cannot be rerun, so the rerun menu option never
				// appears.
				return false;
			}
		}
		#endregion

        protected override void AddGridColumns()
		{
			// Base columns go in first; the server-specific columns follow.
			base.AddGridColumns();

			string dataTemplate = DefaultDataTemplate;

			// We add here our Server-Task specific columns:
			Options.AddColumn(_rm.GetString("startDate"), "StartDate", string.Format(dataTemplate, "StartDateText"), 100, false, false, true);
			Options.AddColumn(_rm.GetString("endDate"), "EndDate", string.Format(dataTemplate, "EndDateText"), 100, false, false, true);

			// Status icon and task icon are shown ahead of the run name.
			string taskTemplate = string.Format(TwoIconAndTextTemplate, "StatusIcon", "Icon", "Name"); 

			Options.AddColumn(_rm.GetString("taskdesc"), "Name", taskTemplate, 250, true, false, true);
			Options.AddColumn(_rm.GetString("starttime"), "StartTime", string.Format(dataTemplate, "StartTimeText"), 160, true, false, false);
			Options.AddColumn(_rm.GetString("startedby"), "ExecutedBy", string.Empty, 160, true, false, true);
			Options.AddColumn(_rm.GetString("endtime"), "EndTime", string.Format(dataTemplate, "EndTimeText"), 160, true, false, false);
			// Status is plain text here, with no progress bar, since a server run has no
			// per-computer counts.
			Options.AddColumn(_rm.GetString("status"), "StatusText", string.Empty , 250, true, false, true);

			Options.AddColumn(string.Empty, "IsSchedule", "{IsSchedule}", 5, false, true, false);

			// Newest runs first.
			Options.SortColumn = "StartTime";
			Options.SortAscending = false;
		}
    }
    
}
