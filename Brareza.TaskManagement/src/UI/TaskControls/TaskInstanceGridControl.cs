namespace Brareza.TaskManagement.UI.TaskControls
{
	using System;
	using System.Data;
	using System.Resources;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using Brareza.NS.Utilities;
	using Brareza.NS.ItemManagement;
	using Brareza.NS.Security;
	using Brareza.DotNetLib.Security;
	using Brareza.DotNetLib.UI.Web;
	using Brareza.TaskManagement.UI.Controls;
	using Brareza.TaskManagement.UI.VirtualWindows;
	using Brareza.TaskManagement.UI.DataProviders;
	using Brareza.WebControls;
	using Brareza.TaskManagement.Common;
	using Brareza.TaskManagement.UI.Controls.Grid;

	/// <summary>
	///	Summary description for TaskInstanceGridControl.
	/// </summary>
	[Guid("6e7ddd1d-f1f0-4296-b6a9-51b9fac2f162")]
	public abstract class TaskInstanceGridControl : GridBasedControl
	{
		/// <summary>
		/// Shared by every instance; strings for the "stop" menu item and the page script come from
		/// this type's resources, not from the page's Resources.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof (TaskInstanceGridControl));

		/// <summary>
		/// The base grid is not tied to a task, so the page script receives the empty item guid
		/// unless a subclass overrides this.
		/// </summary>
		protected virtual NSItemGuid TaskItemGuid
		{
			get			{ return NSItemGuid.EmptyItem; }
		}
	
		/// <summary>
		/// Gets the name of the function in the client that will show the task if the
		/// user selects any row in the task instance grid for this task.
		/// </summary>
		protected string ViewTaskFunction
		{
			// Every client function name below is prefixed with ClientID so two grids on one page
			// register distinct script functions; ClientID is only meaningful once the control
			// sits in a page, hence the guard.
			get
			{
				if(null == Page)
					throw new Exception("Cannot access this property until the control has been added to the page");

				return String.Format ("{0}ShowTask", ClientID);
			}
		}

		/// <summary>
		/// Gets the name of the function in the client that will popup the ResourceManager
		/// for the Computer associated with whichever grid row they select.
		/// </summary>
		protected string ViewComputerFunction
		{
			get
			{
				if(null == Page)
					throw new Exception("Cannot access this property until the control has been added to the page");

				return String.Format ("{0}ViewComputer",ClientID);
			}
		}

		/// <summary>
		/// Gets the name of the function in the client that will popup a dialog with 
		/// the details of a task instance when they double click on the grid.
		/// </summary>
		protected virtual string DrilldownFunction
		{
			get
			{
				if(null == Page)
					throw new Exception("Cannot access this property until the control has been added to the page");

				return String.Format ("{0}GridRowDrilldown",ClientID);
			}
		}

		/// <summary>
		/// Gets the name of the function in the client that will start execution of the 
		/// clicked/right clicked on instance of this task
		/// </summary>
		protected virtual string RunNowFunction
		{
			get
			{
				if(null == Page)
					throw new Exception("Cannot access this property until the control has been added to the page");

				return String.Format ("{0}RunNow",ClientID);
			}
		}

		/// <summary>
		/// Gets the name of the function in the client that will delete the 
		/// clicked/right clicked on instances of this task
		/// </summary>
		protected virtual string DeleteFunction
		{
			get
			{
				if(null == Page)
					throw new Exception("Cannot access this property until the control has been added to the page");

				return String.Format ("{0}DeleteTaskInstances",ClientID);
			}
		}

		/// <summary>
		/// Gets the name of the function in the client that will stop the 
		/// clicked/right clicked on instances of this task
		/// </summary>
		protected virtual string StopFunction
		{
			get
			{
				if(null == Page)
					throw new Exception("Cannot access this property until the control has been added to the page");

				return String.Format ("{0}StopTaskInstances",ClientID);
			}
		}

		/// <summary>
		/// Returns whether or not to show a toolbar button to schedule a run of the current task
		/// </summary>
		protected virtual bool ShowScheduleButton
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns whether or not to show the context menu item to View the computer for this task instance
		/// </summary>
		protected virtual bool ShowViewComputerContextMenuItem
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns whether or not to show the toolbar button to view the details of this task instance
		/// </summary>
		protected virtual bool ShowDetailsButton
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Returns whether or not to show the toolbar button to delete this task
		/// </summary>
		protected virtual bool ShowDeleteButton
		{
			get
			{
				return true;
			}
		}

		// Show the start now menu will check with schedule resource guid. Only show the menu if 
		// it could not find the item or for a user who has permissions on the item.
		// Schedule task guid: 9F53E3D7-D60C-4ea4-B6E6-B8EC207994B3
		protected virtual bool ShowStartNowContextMenu
		{
			// A missing permission item leaves the menu shown; only when the item exists does the
			// user's Read permission decide. Either way it is hidden when scheduling is hidden.
			get
			{
				// Fixed item guid that gates the start-now menu item.
				Guid itemGuid = new Guid("9F53E3D7-D60C-4ea4-B6E6-B8EC207994B3");
				bool	showStartNow = true;
				
				if (Item.ItemExists(itemGuid))
				{
					showStartNow = SecurityCache.DemandForItem(itemGuid, SecurityPermissionConstant.Read);
				}

				return (showStartNow && ShowScheduleButton);
			}
		}

		// Show the stop menu will check with stop resource guid. Only show the menu if 
		// it could not find the item or for a user who has permissions on the item.
		// Stop task guid: 3AED9524-0F5C-4d79-ACFF-3EDCE6D0AA93
		protected virtual bool ShowStopContextMenu
		{
			// Same rule as ShowStartNowContextMenu, but gated by the stop item's guid; stopping is
			// also tied to ShowScheduleButton.
			get
			{
				Guid itemGuid = new Guid("3AED9524-0F5C-4d79-ACFF-3EDCE6D0AA93");
				bool	showStopMenu = true;
				
				if (Item.ItemExists(itemGuid))
				{
					showStopMenu = SecurityCache.DemandForItem(itemGuid, SecurityPermissionConstant.Read);
				}

				return (showStopMenu && ShowScheduleButton);
			}
		}

		/// <summary>
		/// Returns whether or not to show the context menu item to view details about a task instance
		/// </summary>
		protected virtual bool ShowDetailsContextMenu
		{
			get
			{
				return ShowDetailsButton;
			}
		}

		/// <summary>
		/// Returns whether or not to show the context menu item to delete this task instance
		/// </summary>
		protected virtual bool ShowDeleteContextMenu
		{
			get
			{
				return ShowDeleteButton;
			}
		}

		/// <summary>
		/// Returns whether or not to show the context menu item to go to the task instance
		/// </summary>
		protected virtual bool ShowGoToTaskContextMenu
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the javascript to call to show our schedule run dialog
		/// </summary>
		protected virtual string ShowScheduleDialogJavascript
		{
			get
			{
				if(null == Page)
					throw new Exception("Cannot access this property until the control has been added to the page");

				return String.Format("{0}ShowScheduleDialog();", ClientID);
			}
		}

		/// <summary>
		/// Child controls are built lazily in CreateChildControls; subclasses rely on the toolbar
		/// button fields being created here at construction time.
		/// </summary>
		public TaskInstanceGridControl()
		{
		}

		/// <summary>
		/// Fields are created even when their button is hidden so overrides and Render can read
		/// their ClientID without null checks.
		/// </summary>
		protected ToolbarButtonControl			m_buttonSchedule = new ToolbarButtonControl();
		protected ToolbarButtonControl			m_buttonDetails = new ToolbarButtonControl();
		protected ToolbarButtonControl			m_buttonDelete = new ToolbarButtonControl();

		/// <summary>
		/// called to create the child controls
		/// </summary>
		protected override void CreateChildControls()
		{
			// Order matters: the base creates Grid, Toolbar and Options, which the three steps
			// below fill in.
			base.CreateChildControls ();
			AddGridColumns();
			AddToolbarButtons();
			AddGridContextMenu();
		}

		/// <summary>
		/// Adds baseline grid columns
		/// </summary>
		protected virtual void AddGridColumns()
		{
			// Hidden key column; the client-side row functions read TaskInstanceGuid from each
			// selected row.
			Options.AddColumn(string.Empty, "TaskInstanceGuid", "{TaskInstanceGuid}", 5, false, true, false);
		}

		/// <summary>
		/// Adds the baseline toolbar buttons
		/// </summary>
		protected virtual void AddToolbarButtons()
		{
			// schedule button
			if (ShowScheduleButton)
			{
				// Client script and the archive handler in TaskStatusControl find buttons by these
				// IDs, so keep them stable.
				m_buttonSchedule.ID = "m_buttonSchedule";
				Toolbar.ToolbarButtons.Add(m_buttonSchedule);
				m_buttonSchedule.Text = Resources.GetString("scheduleNewTask");
				m_buttonSchedule.LeftIconUrl = "/Brareza/TaskManagement/images/schedtime.gif";
				m_buttonSchedule.DisabledLeftIconUrl = "/Brareza/TaskManagement/images/sched_dis.gif";
				m_buttonSchedule.ClientSideOnClick = ShowScheduleDialogJavascript;
			}

			// details
			if (ShowDetailsButton)
			{
				m_buttonDetails.ID = "buttonDetails";
				m_buttonDetails.LeftIconUrl = "/Brareza/TaskManagement/images/16x16/properties.gif";
				m_buttonDetails.ClientSideOnClick = DrilldownFunction;
				m_buttonDetails.ToolTip = Resources.GetString("selectItemTip");
				Toolbar.ToolbarButtons.Add(m_buttonDetails);
			}

			// delete
			if (ShowDeleteButton)
			{
				// A separator is added only when an earlier button exists, so a toolbar holding
				// just Delete starts without a leading line.
				if ( 0 != Toolbar.ToolbarButtons.Count )
				{
					ToolbarSeparatorControl line = new ToolbarSeparatorControl();
					line.ID = "separator";
					Toolbar.ToolbarButtons.Add(line);
				}
	            
				// TaskStatusControl looks this button up by the ID "buttonDelete" to disable it
				// for archived data.
				m_buttonDelete.ID = "buttonDelete";
				m_buttonDelete.LeftIconUrl = "/Brareza/TaskManagement/images/16x16/delete.gif";
				m_buttonDelete.DisabledLeftIconUrl = "/Brareza/TaskManagement/images/16x16/delete_dis.gif";
				m_buttonDelete.ClientSideOnClick = DeleteFunction;
				m_buttonDelete.ToolTip = Resources.GetString("deleteItemTip");
				Toolbar.ToolbarButtons.Add(m_buttonDelete);
			}
		}

		/// <summary>
		/// Adds context menu items to the grid based on our configuration properties
		/// </summary>
		/// <param name="menu"></param>
		protected virtual void AddGridContextMenuItems(BaseGridMenuProvider menu)
		{
			// Menu order is start now, details, subclass middle items, stop, delete;
			// TaskStatusControl keeps the item at index 1 when switching to the archive, so
			// reordering changes which item survives.
			if (ShowStartNowContextMenu)
			{
				menu.AddMenuItem("",Resources.GetString("startNow"),"/Brareza/TaskManagement/images/16x16/runnow.gif","/Brareza/TaskManagement/images/16x16/runnow.gif",RunNowFunction);
			}

			if (ShowDetailsContextMenu)
			{
				menu.AddMenuItem("",Resources.GetString("details"),"/Brareza/TaskManagement/images/16x16/properties.gif","/Brareza/TaskManagement/images/16x16/properties.gif",DrilldownFunction);
			}

			// Extension point for subclasses to insert items between details and stop.
			AddGridContextMenuItemsMiddle(menu);
			
			if (ShowStopContextMenu)
			{
				menu.AddMenuItem("",_rm.GetString("stop"),"/Brareza/TaskManagement/images/16x16/stop.gif","/Brareza/TaskManagement/images/16x16/stop.gif",StopFunction);
			}

			if (ShowDeleteContextMenu)
			{
				menu.AddMenuItem("",Resources.GetString("delete"),"/Brareza/TaskManagement/images/16x16/delete.gif","/Brareza/TaskManagement/images/16x16/delete.gif",DeleteFunction);
			}
		}

		/// <summary>
		/// Adds the context menu items to the middle of the grid row context menu
		/// </summary>
		protected virtual void AddGridContextMenuItemsMiddle(BaseGridMenuProvider menu)
		{
			if (ShowGoToTaskContextMenu)
			{
				menu.AddMenuItem("",Resources.GetString("viewTask"),"/Brareza/TaskManagement/images/16x16/view.gif","/Brareza/TaskManagement/images/16x16/view.gif",ViewTaskFunction);
			}
			if (ShowViewComputerContextMenuItem)
			{
				menu.AddMenuItem("",Resources.GetString("viewComputer"),"/Brareza/TaskManagement/images/16x16/desktop.gif","/Brareza/TaskManagement/images/16x16/desktop.gif",ViewComputerFunction);
			}
		}

        /// <summary>
        /// Adds context menu items to the grid based on our configuration properties
        /// </summary>
        protected virtual void AddGridContextMenu()
		{
			// A new provider is built on each child control creation and replaces any earlier one
			// on the grid's context menu.
			BaseGridMenuProvider menu = new BaseGridMenuProvider();
			AddGridContextMenuItems(menu);
			Grid.ContextMenu.DataProvider = menu;
		}

		/// <summary>
		/// called when our server control is loaded into the page
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
 
			// The grid must exist before its double-click handler is set; the call is harmless if
			// children were already created.
			EnsureChildControls();
			Grid.ClientSideOnRowDoubleClick = DrilldownFunction;
		}
		
		/// <summary>
		/// called when our server control is prepared for rendering
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// During a ComponentArt callback only grid data goes back, so the page script is
			// registered only on a full render. The cast assumes the host page is a
			// BrarezaPageInstanceCachePage.
			if (!((BrarezaPageInstanceCachePage)Page).IsComponentArtCallback)
			{
				// The resource format's placeholders {0}..{5} are filled positionally; changing
				// the argument order requires changing the resource text too.
				Page.ClientScript.RegisterClientScriptBlock(
					typeof(TaskInstanceGridControl), 
					"mainScript" + ClientID,
					String.Format(_rm.GetString("pagescript_nonlocalized"),
					ClientID, 
					m_gridAndToolbar.Grid.ClientSideGridObject,
					TaskItemGuid, 
					JavascriptHelper.EscapeScriptString(Resources.GetString("selectItemTip")), 
					JavascriptHelper.EscapeScriptString(Resources.GetString("startNowDirtyMessage")), 
					CsrfToken.FullToken));
			}
		}
	}
}
