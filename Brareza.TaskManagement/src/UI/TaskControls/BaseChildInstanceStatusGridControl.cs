/*
 * Grids the child instances of one task instance, one row per computer, without a schedule button.
 * Initialize must receive the instance GUID before the data provider is requested, because
 * TaskInstance loads the instance from that GUID on first use and caches it. Task is loaded and
 * cached the same way from the instance's version GUID. ClientSideRefresh exposes the grid's
 * client refresh function to the control's container.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Brareza.NS;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data ;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.TaskControls
{
    [System.Runtime.InteropServices.Guid("f6f6ce86-a3d4-463b-9d8c-eecddc83d304")]
    public class BaseChildInstanceStatusGridControl : TaskInstanceGridControl, INamingContainer, IChildInstanceStatusGridControl
	{
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( BaseChildInstanceStatusGridControl ) );

		protected TaskInstanceGuid m_taskInstanceGuid;
		protected ITaskExecutionInstance m_taskInstance;
		protected IBaseTask m_task;

		protected virtual ITaskExecutionInstance TaskInstance
		{
			// The ??= pattern loads the instance once and then returns the cached object. A null
			// result is not cached, so the next access tries to load it again.
			get { return m_taskInstance ?? ( m_taskInstance = TaskExecutionInstance.GetTaskInstance( m_taskInstanceGuid ) ); }
		}

		protected virtual IBaseTask Task
		{
			// This reads TaskInstance, so it also depends on Initialize having set the instance
			// GUID.
			get { return m_task ?? ( m_task = ( IBaseTask )VersionItem.GetVersion( ( ItemVersionGuid )TaskInstance.TaskVersionGuid ) ); }
		}

		protected override bool ShowScheduleButton
		{
			get { return false; }
		}

		protected override bool ShowViewComputerContextMenuItem
		{
			get { return true; }
		}

		protected override IGridDataTableProvider GetDataProvider()
		{
			return new BaseChildInstanceGridProvider( TaskInstance );
		}

		protected override void AddGridColumns()
		{
			base.AddGridColumns();

			// Add commom columns to be displayed:

			string computerNameTemplate = string.Format( IconAndTextTemplate, "StatusIcon", "ComputerName" );

			// The hidden URL column carries the value BaseChildInstanceGridProvider writes into
			// each row.
			Options.AddColumn( string.Empty, "ResourceManagerUrl", "{ResourceManagerUrl}", 10, false, true, false );
			Options.AddColumn( Resources.GetString( "computerName" ), "ComputerName", computerNameTemplate, 150, true, false, false );
			// The column is keyed on StartTime but shows the preformatted StartTimeText; the end
			// time column works the same way with EndTimeText.
			Options.AddColumn( Resources.GetString( "startTimeNS" ), "StartTime", string.Format( DefaultDataTemplate, "StartTimeText" ), 160, true, false, false );
			Options.AddColumn( Resources.GetString( "endTime" ), "EndTime", string.Format( DefaultDataTemplate , "EndTimeText" ), 160, true, false, false );
			Options.AddColumn( Resources.GetString( "status" ), "StatusText", string.Empty, 160, true, false, true );
			Options.AddColumn( _rm.GetString( "taskServer" ), "TaskServerName", string.Empty, 160, false, false, true );

			Options.SortColumn = "StatusText";
			Options.SortAscending = true;
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Set the default height of the grid table
			Grid.Height = Unit.Pixel( 340 );
		}

		#region IChildInstanceStatusGridControl Members

		public void Initialize( TaskInstanceGuid taskInstanceGuid )
		{
			m_taskInstanceGuid = taskInstanceGuid;
		}

		public string ClientSideRefresh
		{
			get { return Grid.ClientSideRefreshFunction; }
		}

		#endregion
	}
}
