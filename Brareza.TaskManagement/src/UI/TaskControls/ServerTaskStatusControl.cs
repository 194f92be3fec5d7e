/*
 * Builds the task status grid for server-run tasks. GetDataProvider creates a provider for the
 * current task's Guid that honours UseHierarchyData. AddGridColumns adds the date, instance,
 * executor, end time and status columns after the base columns, sorted newest start first.
 * Subclasses such as the resource task instance grid look these columns up by field name, so
 * renaming a field here breaks them.
 */
using System;
using Brareza.NS.UI;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.NS.ItemManagement;
using Brareza.TaskManagement.Common;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.TaskControls
{
	/// <summary>
	/// Task status grid for tasks that run on the server.
	/// </summary>
	[System.Runtime.InteropServices.Guid("a6400234-2693-4afa-8869-9a353fb511fa")]
	public class ServerTaskStatusControl : TaskStatusControl
	{
		private static readonly BrarezaResourceManager _rm =
			BrarezaResourceManager.GetResourceManager( typeof( ServerTaskStatusControl ) );

		#region overridden methods

		protected override IGridDataTableProvider GetDataProvider()
		{
			// A new provider is built on each call, keyed by the Task's Guid.
			return new TaskStatusControlGridProvider( new NSItemGuid( Task.Guid ), UseHierarchyData );
		}

		protected override void AddGridColumns()
		{
			base.AddGridColumns();

			string defaultDataTemplate = DefaultDataTemplate;
			string instanceDataTemplate = string.Format( TwoIconAndTextTemplate,
				"StatusIcon", "Icon", "InstanceName" );

			// Each date column is bound to its raw field but displays the matching Text field
			// through the default template. For example, StartDate shows StartDateText.
			Options.AddColumn( _rm.GetString("startDate"), "StartDate", string.Format( defaultDataTemplate, "StartDateText" ), 100, false, false, true );
			Options.AddColumn( _rm.GetString("endDate"), "EndDate", string.Format( defaultDataTemplate, "EndDateText" ), 100, false, false, true );
			Options.AddColumn( _rm.GetString("taskdesc"), "InstanceName", instanceDataTemplate, 250, true, false, true );
			Options.AddColumn( _rm.GetString("starttime"), "StartTime", string.Format( defaultDataTemplate, "StartTimeText" ), 160, true, false, false );
			Options.AddColumn( _rm.GetString("startedby"), "ExecutedBy", string.Empty, 160, true, false, true );
			Options.AddColumn( _rm.GetString("endtime"), "EndTime", string.Format( defaultDataTemplate, "EndTimeText" ), 160, true, false, false );
			Options.AddColumn( _rm.GetString("status"), "StatusText", string.Empty, 250, true, false, true );

			Options.SortColumn = "StartTime";
			Options.SortAscending = false;
		}

		#endregion
	}
}
