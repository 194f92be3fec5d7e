/*
 * Shows a grid of recently used tasks. The data provider below loads up to 100 rows, the control
 * defines the columns, toolbar and context menu, and a script block registered before rendering
 * adds the client-side code. The toolbar button, context menu and row double-click all call client
 * functions whose names are the control's ClientID plus a fixed suffix, so those names must match
 * the registered script.
 */
using System;
using System.Text;
using System.Data;

using Brareza.WebControls;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.DataProviders;
using Brareza.TaskManagement.UI.Controls.Grid;

using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.DotNetLib.Logging;


namespace Brareza.TaskManagement.UI.PortalControls
{
	[System.Runtime.InteropServices.Guid("d47957dd-ade7-4482-bd67-aef557d39287")]
	public class MostRecentlyUsedGrid : GridBasedControl
	{
		#region private members

		private static readonly BrarezaResourceManager _rm =
			BrarezaResourceManager.GetResourceManager( typeof( MostRecentlyUsedGrid ) );

		#endregion

		#region protected functions

		/// <summary>
		/// Client function name for viewing a task. For a control whose ClientID is "mru1" this
		/// yields "mru1ShowTask", so each instance on a page gets its own name.
		/// </summary>
		protected string ViewTaskFunction
		{
			get { return string.Format( "{0}ShowTask", ClientID ); }
		}

		protected string ScheduleFunction
		{
			get { return string.Format( "{0}ShowScheduleDialog", ClientID ); }
		}

		#endregion

		#region event handlers

		protected override void OnInit( EventArgs e )
		{
			base.OnInit( e );

			// The script is registered in PreRender, which runs after the child controls (and so
			// the grid) have been created.
			PreRender += new EventHandler( MostRecentlyUsedGrid_PreRender );
		}

		#endregion

		#region overridden functions

		protected override IGridDataTableProvider GetDataProvider()
		{
			return new MostRecentlyUsedGridDataProvider();
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// The Name column shows the Icon field's image beside the Name text, using the shared
			// icon-and-text template.
			string nameDataTemplate = string.Format( IconAndTextTemplate, "Icon", "Name" );
			string defaultDataTemplate = DefaultDataTemplate;

			Options.AddColumn( _rm.GetString("taskGuid"), "Guid", "{Guid}", 150, false, true, false );
			Options.AddColumn( _rm.GetString("usedDate"), "LastDate", string.Format( defaultDataTemplate, "LastDateText" ), 160, false, false, true );
			Options.AddColumn( _rm.GetString("taskType"), "TaskType", string.Empty, 160, false, false, true );
			Options.AddColumn( string.Empty, "Url", "{Url}", 10, false, true, false );
			Options.AddColumn( _rm.GetString("name"), "Name", nameDataTemplate, 200, true, false, false );
			Options.AddColumn( _rm.GetString("lastUsed"), "LastTime", string.Empty, 160, true, false, false );
			Options.AddColumn( _rm.GetString("usedBy"), "UsedBy", string.Empty, 160, true, false, true );

			// Sorts on LastTime descending, so the most recently used task is listed first.
			Options.SortColumn = "LastTime";
			Options.SortAscending = false;

			ToolbarButtonControl scheduleButton = new ToolbarButtonControl();
			scheduleButton.ID = "buttonSchedule";
			scheduleButton.Text = _rm.GetString("schedule");
			scheduleButton.LeftIconUrl = "/Brareza/TaskManagement/images/schedtime.gif";
			scheduleButton.ClientSideOnClick = ScheduleFunction;
			Toolbar.ToolbarButtons.Add( scheduleButton );

			BaseGridMenuProvider contextMenu = new BaseGridMenuProvider();
			contextMenu.AddMenuItem( string.Empty, _rm.GetString("schedule"), "/Brareza/TaskManagement/images/schedtime.gif", "/Brareza/TaskManagement/images/schedtime.gif", ScheduleFunction );
			contextMenu.AddMenuItem( string.Empty, _rm.GetString("viewTask"), "/Brareza/TaskManagement/images/16x16/view.gif", "/Brareza/TaskManagement/images/16x16/view.gif", ViewTaskFunction );

			Grid.ContextMenu.DataProvider = contextMenu;
			Grid.ClientSideOnRowDoubleClick = ViewTaskFunction;
		}

		#endregion

		#region private functions

		private void MostRecentlyUsedGrid_PreRender( object sender, EventArgs e )
		{
			// This is skipped on callback requests, where the page is not fully rendered.
			// Registration is keyed by this type and "pageScript", so only the first registration
			// on a page is kept, formatted with that grid's ClientID.
			if( !Page.IsCallback )
			{
				// add a client side script block to deal with the add button
				Page.ClientScript.RegisterClientScriptBlock(
					GetType(), "pageScript",
					string.Format( _rm.GetString("MostRecentlyUsedGrid_nonlocalized"), ClientID, Grid.ClientSideGridObject ) );
			}
		}

		#endregion
	}

	public class MostRecentlyUsedGridDataProvider : IGridDataTableProvider
	{
		#region public functions

		public virtual DataTable LoadData( BrarezaGridControlOptions options, System.Web.HttpRequest request )
		{
			using (Profiling.CodeProfiling.CodeProfiler.StartProfiling("MostRecentlyUsedGridDataProvider", "LoadData"))
			using (EventLog.MeasureOperation(
					EventLog.SEVERITY_PROFILE,
					() => LogHelper.General > 1,
					"Loading most recently used tasks UI data",
					"MostRecentlyUsedGridDataProvider",
					"LoadData"))
			{
				// Fetches at most 100 rows. UpdateData can then change the table in place before
				// the grid receives it.
				DataTable dt = TaskInformationAccess.GetMostRecentlyUsedTable( 100 );

				UpdateData( dt );

				return dt;
			}
		}

		#endregion

		#region protected functions

		/// <summary>
		/// This is an empty hook. Subclasses override it to add to or alter the loaded table before
		/// it is returned.
		/// </summary>
		protected virtual void UpdateData( DataTable dt ) { }

		#endregion
	}
}
