/*
 * Task-instance status grid that fixes which actions the base TaskInstanceGridControl offers and
 * defines the columns it shows. The Show overrides turn off the delete and schedule buttons while
 * keeping the go-to-task, start-now and stop context menus. GetDataProvider supplies a
 * GenericTaskStatusGridDataProvider, and CreateChildControls adds three columns once the base
 * controls exist.
 */
namespace Brareza.TaskManagement.UI.Controls
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Brareza.NS;
	using Brareza.TaskManagement.UI.Controls.Grid;

	[Guid("d3161b02-8daf-4883-bca2-361440983061")]
	public class GenericTaskStatusGrid : TaskManagement.UI.TaskControls.TaskInstanceGridControl, System.Web.UI.INamingContainer
	{
		protected override bool ShowDeleteButton
		{
			get
			{
				return false;
			}
		}
		protected override bool ShowGoToTaskContextMenu
		{
			get
			{
				return true;
			}
		}
		protected override bool ShowScheduleButton
		{
			get
			{
				return false;
			}
		}
		protected override bool ShowStartNowContextMenu
		{
			get
			{
				return true;
			}
		}
		protected override bool ShowStopContextMenu
		{
			get
			{
				return true;
			}
		}



		public GenericTaskStatusGrid() : base()
		{
		}


		protected override IGridDataTableProvider GetDataProvider()
		{
			IGridDataTableProvider provider = new GenericTaskStatusGridDataProvider();

			return provider;
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Fills the base class's two-icon-and-text template with the status icon, icon and
			// instance name fields for the description column.
			string template = String.Format(TwoIconAndTextTemplate, "StatusIcon", "Icon", "InstanceName");
			Options.AddColumn(Resources.GetString("description"), "InstanceName", template, 200, true, false, false);
			Options.AddColumn(Resources.GetString("startTimeNS"), "StartTime", string.Empty, 160, true, false, false);
			Options.AddColumn(Resources.GetString("status"), "StatusText", string.Empty, 200, true, false, true);

			// Newest instances first: rows are sorted by start time, descending.
			Options.SortColumn = "StartTime";
			Options.SortAscending = false;
		}
	}
}
