/*
 * Builds ASP.NET grid controls that list task instances, each with a toolbar, a right-click menu
 * and generated client script. In TaskInstanceGridControl, CreateChildControls adds columns,
 * toolbar buttons and menu items through virtual hooks, and subclasses decide what appears by
 * overriding the Show* flags. OnPreRender then preselects a row from the TaskInstanceGuid request
 * parameter and registers the page script. Client function names are built from the ClientID, so
 * each instance's script is kept apart. BaseChildTaskInstanceGridControl and
 * ChildTaskInstanceGridControl list the children of one task instance, loaded lazily from a guid
 * passed to Initialize. TaskStatusControl shows the instances of one task; the task must be
 * supplied through its ITaskEditControl methods before child controls are built, and it ties
 * toolbar buttons to the page's clean and dirty handlers.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.Utilities;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.DataProviders;
using Brareza.TaskManagement.UI.Controls;
using Brareza.DotNetLib.UI.Web;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.WebControls;
using Brareza.DotNetLib;
using Brareza.Profiling.CodeProfiling;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.UI.VirtualWindows;
using Brareza.DotNetLib.Collections;
using Brareza.Common.Collections.Generic;

namespace Brareza.TaskManagement.UI.TaskControls.SP3
{
	/// <summary>
	/// Abstract base for the task instance grids. The Show* flags are read during child creation
	/// and again when menus, visibility and scripts are produced, so a value that changed between
	/// those stages would leave the toolbar, menu and script out of step.
	/// </summary>
	[Guid("f3c5073c-4fb0-4949-b65f-c0816106b302")]
    public abstract class TaskInstanceGridControl : GridBasedControl
	{
		/// <summary>
		/// Buttons exist from construction but are only put on the toolbar by AddToolbarButtons
		/// when their Show* flag is true; TaskStatusControl also sets m_buttonRerun visibility at
		/// pre-render.
		/// </summary>
		protected ToolbarButtonControl m_buttonRerun = new ToolbarButtonControl();
		protected ToolbarButtonControl m_buttonSchedule = new ToolbarButtonControl();
		protected ToolbarButtonControl m_buttonDetails = new ToolbarButtonControl();
		protected ToolbarButtonControl m_buttonDelete = new ToolbarButtonControl();

		/// <summary>
		/// Per-type resource manager whose pagescript_nonlocalized entry is the format string used
		/// in RegisterClientScript. Subclasses declare their own _rm, so the same key can resolve
		/// to a different string there.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskInstanceGridControl));

		/// <summary>
		/// The task that this control will display the status for. 
		/// </summary>
		protected virtual NSItemGuid TaskItemGuid
		{
			// Empty by default; subclasses return the guid of the task they show, and this value
			// is passed into the page script.
			get { return NSItemGuid.EmptyItem; }
		}

		/// <summary>
		/// Reads the TaskInstanceGuid request parameter and keeps only the text before the first
		/// comma, so "A,B" parses as A. An absent parameter gives Guid.Empty, which turns off row
		/// preselection in OnPreRender; text that is not a guid makes the Guid constructor throw
		/// FormatException.
		/// </summary>
		private Guid TaskInstanceGuid
		{
			get
			{
				Guid guid = Guid.Empty;
				if (this.Page.Request.Params["TaskInstanceGuid"] != null)
				{
					guid = new Guid(this.Page.Request.Params["TaskInstanceGuid"].Split(',')[0]);
				}
				return guid;
			}
		}

		/// <summary>
		/// Each function-name property puts a fixed suffix after the ClientID, so two controls on
		/// one page get distinct client function names; a ClientID of grid1 gives grid1ShowTask.
		/// They throw while the control has no page, because ClientID depends on the control's
		/// place in the page tree.
		/// </summary>
		protected string ViewTaskFunction
		{
			get
			{
				if (this.Page == null)
				{
					throw new Exception("Cannot access this property until the control has been added to the page");
				}

				return string.Format("{0}ShowTask", this.ClientID);
			}
		}
		protected string ViewComputerFunction
		{
			get
			{
				if (this.Page == null)
				{
					throw new Exception("Cannot access this property until the control has been added to the page");
				}

				return string.Format("{0}ViewComputer", this.ClientID);
			}
		}
		protected virtual string DrilldownFunction
		{
			get
			{
				if (this.Page == null)
				{
					throw new Exception("Cannot access this property until the control has been added to the page");
				}

				return string.Format("{0}GridRowDrilldown", this.ClientID);
			}
		}
		protected virtual string RerunFunction
		{
			get
			{
				if (this.Page == null)
				{
					throw new Exception("Cannot access this property until the control has been added to the page");
				}

				return string.Format("{0}RerunFailed", this.ClientID);
			}
		}
		protected virtual string RunNowFunction
		{
			get
			{
				if (this.Page == null)
				{
					throw new Exception("Cannot access this property until the control has been added to the page");
				}

				return string.Format("{0}RunNow", this.ClientID);
			}
		}
		protected virtual string DeleteFunction
		{
			get
			{
				if (this.Page == null)
				{
					throw new Exception("Cannot access this property until the control has been added to the page");
				}

				return string.Format("{0}DeleteTaskInstances", this.ClientID);
			}
		}
		protected virtual string StopFunction
		{
			get
			{
				if (this.Page == null)
				{
					throw new Exception("Cannot access this property until the control has been added to the page");
				}
				return string.Format("{0}StopTaskInstances", this.ClientID);
			}
		}

		/// <summary>
		/// Default visibility flags for subclasses to override. The context-menu flags below derive
		/// from these, so hiding a button also hides the matching menu item unless the menu flag is
		/// overridden as well.
		/// </summary>
		protected virtual bool ShowRerunButton
		{
			get
			{
				return true;
			}
		}
		protected virtual bool ShowScheduleButton
		{
			get
			{
				return true;
			}
		}
		protected virtual bool ShowViewComputerContextMenuItem
		{
			get
			{
				return false;
			}
		}
		protected virtual bool ShowDetailsButton
		{
			get
			{
				return true;
			}
		}
		protected virtual bool ShowDeleteButton
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Rerun in the menu follows Start Now by default, including its permission check.
		/// </summary>
		protected virtual bool ShowRerunContextMenu
		{
			get
			{
				return ShowStartNowContextMenu;
			}
		}

		/// <summary>
		/// Start Now is shown only when the schedule button is shown and the user may read a fixed
		/// item. If that item does not exist, the check is skipped and rights stay true, so only an
		/// existing item with Read denied hides the entry. Each read calls ItemExists and possibly
		/// the security cache again.
		/// </summary>
		protected virtual bool ShowStartNowContextMenu
		{
			get
			{
				Guid parentItemGuid = new Guid("9F53E3D7-D60C-4ea4-B6E6-B8EC207994B3");

				bool hasRights = true;
				if (Brareza.NS.ItemManagement.Item.ItemExists(parentItemGuid))
				{
					hasRights = SecurityCache.DemandForItem(parentItemGuid, SecurityPermissionConstant.Read);
				}

				return hasRights && this.ShowScheduleButton;
			}
		}
		/// <summary>
		/// Same rule as ShowStartNowContextMenu, checked against a different fixed item.
		/// </summary>
		protected virtual bool ShowStopContextMenu
		{
			get
			{
				Guid parentItemGuid = new Guid("3AED9524-0F5C-4d79-ACFF-3EDCE6D0AA93");

				bool hasRights = true;
				if (Brareza.NS.ItemManagement.Item.ItemExists(parentItemGuid))
				{
					hasRights = SecurityCache.DemandForItem(parentItemGuid, SecurityPermissionConstant.Read);
				}

				return hasRights && this.ShowScheduleButton;
			}
		}
		protected virtual bool ShowDetailsContextMenu
		{
			get
			{
				return ShowDetailsButton;
			}
		}
		protected virtual bool ShowDeleteContextMenu
		{
			get
			{
				return ShowDeleteButton;
			}
		}
		protected virtual bool ShowGoToTaskContextMenu
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Unlike the other function-name properties, which return bare names, this returns a
		/// complete call with parentheses and a semicolon.
		/// </summary>
		protected virtual string ShowScheduleDialogJavascript
		{
			get
			{
				if (this.Page == null)
				{
					throw new Exception("Cannot access this property until the control has been added to the page");
				}

				return string.Format("{0}ShowScheduleDialog();", this.ClientID);
			}
		}

		/// <summary>
		/// Base creates the grid and toolbar first, then the virtual hooks fill them. Overrides of
		/// the hooks run inside this call, so anything they read, such as TaskStatusControl.Task,
		/// must be ready before EnsureChildControls first runs.
		/// </summary>
		protected override void CreateChildControls()
		{
            base.CreateChildControls();

			AddGridColumns();
			AddToolbarButtons();
			AddGridContextMenu();
		}

		protected virtual void AddGridColumns()
		{
			// Narrow TaskInstanceGuid column; OnPreRender selects rows by this data column, so
			// subclasses that replace the columns must keep it.
			base.Options.AddColumn(String.Empty, "TaskInstanceGuid", "{TaskInstanceGuid}", 5, false, true, false);
		}

		/// <summary>
		/// Adds buttons in the order schedule, rerun, details, delete, each only when its flag
		/// allows.
		/// </summary>
		protected virtual void AddToolbarButtons()
		{
			if (this.ShowScheduleButton)
			{
				m_buttonSchedule.ID = "m_buttonSchedule";
				this.Toolbar.ToolbarButtons.Add(m_buttonSchedule);
				m_buttonSchedule.Text = TaskManagement.Resources.GetString("scheduleNewTask");
				m_buttonSchedule.LeftIconUrl = "/Brareza/TaskManagement/images/schedtime.gif";
				m_buttonSchedule.DisabledLeftIconUrl = "/Brareza/TaskManagement/images/sched_dis.gif";
				m_buttonSchedule.ClientSideOnClick = this.ShowScheduleDialogJavascript;
			}

			if (this.ShowRerunButton)
			{
				m_buttonRerun.ID = "m_buttonRerun";
				this.Toolbar.ToolbarButtons.Add(m_buttonRerun);
				m_buttonRerun.Text = TaskManagement.Resources.GetString("rerunFailed");
				m_buttonRerun.ToolTip = TaskManagement.Resources.GetString("rerunOnFailedTip");
				m_buttonRerun.LeftIconUrl = "/Brareza/TaskManagement/images/16x16/runnow.gif";
				m_buttonRerun.DisabledLeftIconUrl = "/Brareza/TaskManagement/images/16x16/runnow.gif";
				m_buttonRerun.ClientSideOnClick = this.RerunFunction;
			}

			if (this.ShowDetailsButton)
			{
				m_buttonDetails.ID = "buttonDetails";
				m_buttonDetails.LeftIconUrl = "/Brareza/TaskManagement/images/16x16/properties.gif";
				m_buttonDetails.ClientSideOnClick = this.DrilldownFunction;
				m_buttonDetails.ToolTip = TaskManagement.Resources.GetString("selectItemTip");
				this.Toolbar.ToolbarButtons.Add(m_buttonDetails);
			}

			if (this.ShowDeleteButton)
			{
				// A separator is added only when some button precedes delete, so delete on its own
				// gets none. In TaskStatusControl the quick-run button is always added first, so
				// the separator always appears there.
				if (this.Toolbar.ToolbarButtons.Count > 0)
				{
					ToolbarSeparatorControl separator = new ToolbarSeparatorControl();
					separator.ID = "separator";
					this.Toolbar.ToolbarButtons.Add(separator);
				}

				m_buttonDelete.ID = "buttonDelete";
				m_buttonDelete.LeftIconUrl = "/Brareza/TaskManagement/images/16x16/delete.gif";
				m_buttonDelete.DisabledLeftIconUrl = "/Brareza/TaskManagement/images/16x16/delete_dis.gif";
				m_buttonDelete.ClientSideOnClick = this.DeleteFunction;
				m_buttonDelete.ToolTip = TaskManagement.Resources.GetString("deleteItemTip");
				this.Toolbar.ToolbarButtons.Add(m_buttonDelete);
			}
		}

		/// <summary>
		/// Menu order is start now, rerun, details, then the middle hook, stop and delete;
		/// subclasses insert items between details and stop by overriding
		/// AddGridContextMenuItemsMiddle.
		/// </summary>
		protected virtual void AddGridContextMenuItems(BaseGridMenuProvider menu)
		{
			if (this.ShowStartNowContextMenu)
			{
				menu.AddMenuItem("startNow", TaskManagement.Resources.GetString("startNow"), "/Brareza/TaskManagement/images/16x16/runnow.gif", "/Brareza/TaskManagement/images/16x16/runnow.gif", this.RunNowFunction);
			}
			if (this.ShowRerunContextMenu)
			{
				menu.AddMenuItem("rerunOnFailed", TaskManagement.Resources.GetString("rerunOnFailed"), "/Brareza/TaskManagement/images/16x16/runnow.gif", "/Brareza/TaskManagement/images/16x16/runnow.gif", this.RerunFunction);
			}
			if (this.ShowDetailsContextMenu)
			{
				menu.AddMenuItem("details", TaskManagement.Resources.GetString("details"), "/Brareza/TaskManagement/images/16x16/properties.gif", "/Brareza/TaskManagement/images/16x16/properties.gif", this.DrilldownFunction);
			}

			AddGridContextMenuItemsMiddle(menu);

			if (this.ShowStopContextMenu)
			{
				// Stop text comes from this type's resource manager rather than from the shared
				// TaskManagement.Resources used by the other items.
				menu.AddMenuItem("stop", _rm.GetString("stop"), "/Brareza/TaskManagement/images/16x16/stop.gif", "/Brareza/TaskManagement/images/16x16/stop.gif", this.StopFunction);
			}

			if (this.ShowDeleteContextMenu)
			{
				menu.AddMenuItem("delete", TaskManagement.Resources.GetString("delete"), "/Brareza/TaskManagement/images/16x16/delete.gif", "/Brareza/TaskManagement/images/16x16/delete.gif", this.DeleteFunction);
			}
		}

		/// <summary>
		/// View Task and View Computer are added with an empty key, unlike the keyed items in
		/// AddGridContextMenuItems.
		/// </summary>
		protected virtual void AddGridContextMenuItemsMiddle(BaseGridMenuProvider menu)
		{
			if (this.ShowGoToTaskContextMenu)
			{
				menu.AddMenuItem("", TaskManagement.Resources.GetString("viewTask"), "/Brareza/TaskManagement/images/16x16/view.gif", "/Brareza/TaskManagement/images/16x16/view.gif", this.ViewTaskFunction);
			}
			if (this.ShowViewComputerContextMenuItem)
			{
				menu.AddMenuItem("", TaskManagement.Resources.GetString("viewComputer"), "/Brareza/TaskManagement/images/16x16/desktop.gif", "/Brareza/TaskManagement/images/16x16/desktop.gif", this.ViewComputerFunction);
			}
		}

		/// <summary>
		/// The menu is filled before it is attached to the grid; the show handler name follows the
		/// same ClientID-prefix scheme as the other client functions.
		/// </summary>
		protected virtual void AddGridContextMenu()
		{
			BaseGridMenuProvider menu = new BaseGridMenuProvider();
			this.AddGridContextMenuItems(menu);

			this.Grid.ContextMenu.DataProvider = menu;
			this.Grid.ClientSideOnContextMenuShow = string.Format("{0}OnContextMenuShow", this.ClientID);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Ensures columns, toolbar and menu exist before the double-click handler is set, so
			// double-clicking a row runs the same drilldown as the details button.
			this.EnsureChildControls();

			this.Grid.ClientSideOnRowDoubleClick = this.DrilldownFunction;
		}

		protected override void OnPreRender(EventArgs e)
		{
			// The profiler scope covers the whole pre-render, including the base call and script
			// registration.
			using (CodeProfiler cp = CodeProfiler.StartProfiling(this, "OnPreRender"))
			{
				base.OnPreRender(e);

				// When the request names a task instance, the grid preselects the row whose
				// TaskInstanceGuid column equals it; the property parses the request parameter
				// again on each read.
				if (TaskInstanceGuid != Guid.Empty)
				{
					this.Grid.Selection = new BrarezaGridControlSelectionCriteria();
					this.Grid.Selection.DataColumn = "TaskInstanceGuid";
					this.Grid.Selection.Value = TaskInstanceGuid.ToString();
				}

				RegisterClientScript();
			}
		}

		/// <summary>
		/// Generate the expected script for the control on the page
		/// </summary>
		private void RegisterClientScript()
		{
			// The cast requires the page to be a BrarezaPageInstanceCachePage, and nothing is
			// registered during a grid callback. Resource texts are escaped because they are
			// placed inside script string literals; the argument order must match the placeholders
			// of pagescript_nonlocalized.
			if (!((BrarezaPageInstanceCachePage)this.Page).IsComponentArtCallback)
			{
				string fullScript = string.Format(
					_rm.GetString("pagescript_nonlocalized"),
					this.ClientID,
					m_gridAndToolbar.Grid.ClientSideGridObject,
					TaskItemGuid,
					JavascriptHelper.EscapeScriptString(TaskManagement.Resources.GetString("selectItemTip")),
					JavascriptHelper.EscapeScriptString(TaskManagement.Resources.GetString("startNowDirtyMessage")),
					JavascriptHelper.EscapeScriptString(TaskManagement.Resources.GetString("deleteItemTip")),
					JavascriptHelper.EscapeScriptString(TaskManagement.Resources.GetString("rerunOnFailedTip")),
					CsrfToken.FullToken);

				// The block is registered under a fixed type and key, and ClientScriptManager
				// ignores a second block with the same pair, so on a page with several of these
				// controls only the first control's script is emitted.
				this.Page.ClientScript.RegisterClientScriptBlock(
					typeof(TaskInstanceGridControl),
					"mainScript",
					fullScript);
			}
		}
	}

	/// <summary>
	/// Abstract base for grids listing the children of one task instance. Schedule and rerun are
	/// hidden and View Computer is shown; with ShowScheduleButton false, the inherited Start Now
	/// and Stop menu items are hidden too.
	/// </summary>
	[Guid("022f6899-fe29-49fc-be30-619186d8dc3e")]
	public abstract class BaseChildTaskInstanceGridControl : TaskInstanceGridControl, INamingContainer
	{
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(BaseChildTaskInstanceGridControl));

		/// <summary>
		/// Guid of the instance whose children are listed; ChildTaskInstanceGridControl.Initialize
		/// sets it, and TaskInstance reads it lazily.
		/// </summary>
		protected TaskInstanceGuid m_taskInstanceGuid;
		protected ITaskExecutionInstance m_taskInstance;
		protected TaskManagement.IBaseTask m_task;

		protected virtual ITaskExecutionInstance TaskInstance
		{
			get
			{
				// Loads the instance on first read and keeps it for the control's lifetime, so
				// m_taskInstanceGuid must already be set by then.
				if (m_taskInstance == null)
				{
					m_taskInstance = TaskExecutionInstance.GetTaskInstance(m_taskInstanceGuid);
				}

				return m_taskInstance;
			}
		}

		protected override NSItemGuid TaskItemGuid
		{
			// The task guid comes from the loaded instance, so reading this triggers both lazy
			// loads.
			get { return new NSItemGuid(Task.Guid); }
		}

		protected virtual IBaseTask Task
		{
			get
			{
				// Resolves the task through the instance's task version guid, casts it to
				// IBaseTask and caches the result.
				if (m_task == null)
				{
					m_task = (IBaseTask)VersionItem.GetVersion(this.TaskInstance.TaskVersionGuid);
				}

				return m_task;
			}
		}

		protected override bool ShowScheduleButton
		{
			get
			{
				return false;
			}
		}
		protected override bool ShowViewComputerContextMenuItem
		{
			get
			{
				return true;
			}
		}
		protected override bool ShowRerunButton
		{
			get
			{
				return false;
			}
		}

		protected override bool ShowRerunContextMenu
		{
			get
			{
				return false;
			}
		}

        protected override void AddGridColumns()
        {
            // Replaces the base columns instead of extending them, so the TaskInstanceGuid column
            // is added again first to keep row preselection working. The computer column formats
            // IconAndTextTemplate with StatusIcon and ComputerName so the status icon appears
            // beside the name.
            string iconColumn = String.Format(this.IconAndTextTemplate, "StatusIcon", "ComputerName");

            base.Options.AddColumn(String.Empty, "TaskInstanceGuid", "{TaskInstanceGuid}", 5, false, true, false);

            base.Options.AddColumn(TaskManagement.Resources.GetString("computerName"), "ComputerName", iconColumn, 150, true, false, false);

            base.Options.AddColumn(TaskManagement.Resources.GetString("startTimeNS"), "StartTime", String.Format(this.DefaultDataTemplate, "StartTimeText"), 160, true, false, false);
            base.Options.AddColumn(TaskManagement.Resources.GetString("endTime"), "EndTime", String.Format(this.DefaultDataTemplate, "EndTimeText"), 160, true, false, false);
            base.Options.AddColumn(TaskManagement.Resources.GetString("status"), "StatusText", String.Empty, 160, true, false, true);

            base.Options.AddColumn(_rm.GetString("taskServer"), "TaskServerName", String.Empty, 160, false, false, true);

            // Rows start sorted by status text, ascending.
            base.Options.SortColumn = "StatusText";
            base.Options.SortAscending = true;
        }

		protected override void CreateChildControls()
		{
            base.CreateChildControls();

			// Set after base creation, because the grid is only configured once
			// base.CreateChildControls has run.
			this.Grid.Height = Unit.Pixel(340);
		}
	}


	/// <summary>
	/// Concrete child-instance grid. Initialize must be called before the data provider is
	/// requested, because GetDataProvider reads TaskInstance.
	/// </summary>
	[Guid("ff710729-f246-42e6-a2d5-eecb9979c19f")]
    public class ChildTaskInstanceGridControl : BaseChildTaskInstanceGridControl, INamingContainer, IChildInstanceStatusGridControl
	{
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ChildTaskInstanceGridControl));

		protected override IGridDataTableProvider GetDataProvider()
		{
			// Builds the SP3 child-instance provider from the loaded instance's guid, through
			// SafeGuid.
			return new TaskManagement.UI.DataProviders.SP3.ChildInstanceGridDataProvider(this.TaskInstance.TaskInstanceGuid.SafeGuid());
		}

		public void Initialize(TaskInstanceGuid taskInstanceGuid)
		{
			m_taskInstanceGuid = taskInstanceGuid;
		}

		/// <summary>
		/// Exposes the grid's client refresh function name so a hosting page can reload the list.
		/// </summary>
		public string ClientSideRefresh
		{
			get
			{
				return this.Grid.ClientSideRefreshFunction;
			}
		}
	}

    /// <summary>
    /// Abstract status grid for one task, used as a task edit control. Every flag that depends on
    /// the task throws until SetTaskInstance, SaveTaskValues or ResetControl has supplied it.
    /// </summary>
    [Guid("2cea2e4e-4465-4f31-9b72-121f7bc30d98")]
    public abstract class TaskStatusControl : TaskInstanceGridControl, INamingContainer, ITaskEditControl
    {
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskStatusControl));

        protected TaskManagement.IBaseTask m_task;
        protected ToolbarButtonControl m_buttonScheduleQuickRun = new ToolbarButtonControl();
        protected QuickRunNowDialog m_quickRunNow = new QuickRunNowDialog();

        /// <summary>
        /// Added as the first child in CreateChildControls.
        /// </summary>
        protected PageInstanceCache m_cache = new PageInstanceCache();

        /// <summary>
        /// The task that this control will display the status for. 
        /// </summary>
        protected virtual TaskManagement.IBaseTask Task
        {
            get
            {
                // Throws instead of returning null, so every flag built on Task fails at once when
                // no task has been set.
                if (m_task == null)
                {
                    throw new Exception("Cannot access this property before SetTaskInstance has been called");
                }
                return this.m_task;
            }
        }


        /// <summary>
        /// True when the task has the resources input parameter.
        /// </summary>
        protected virtual bool HasAssignedResourcesParameter
        {
            get { return Task.InputParameters.ContainsKey(InputParamConstants.ResourcesParameterName); }
        }

        protected virtual bool IsClientTaskWithOneParam
        {
            // && binds tighter than ||, so this means resources parameter present and either a
            // client task with at most two parameters or any task with at most one. A client task
            // with resources plus one other parameter gives true; a non-client task with two
            // parameters gives false.
            get { return HasAssignedResourcesParameter && (Task is IClientTask && Task.InputParameters.Count <= 2 || Task.InputParameters.Count <= 1); }
        }
        /// <summary>
        /// Quick run also requires the user to be able to run the task.
        /// </summary>
        protected virtual bool ShowQuickRunNow
        {
            get { return IsClientTaskWithOneParam && this.ShowScheduleButton; }
        }
        /// <summary>
        /// Rerun is offered only for client tasks that take resources and that the user can run.
        /// </summary>
        protected override bool ShowRerunButton
        {
            get { return HasAssignedResourcesParameter && Task is IClientTask && this.ShowScheduleButton; }
        }

        /// <summary>
        /// Both flags come straight from the task's permissions for the current user.
        /// </summary>
        protected override bool ShowScheduleButton
        {
            get { return Task.UserCanRun; }
        }
        protected override bool ShowDeleteButton
        {
            get { return Task.UserCanDelete; }
        }

        protected override NSItemGuid TaskItemGuid
        {
            get { return new NSItemGuid(this.Task.Guid); }
        }

        protected override void CreateChildControls()
        {
            // m_cache is added before base creation so it precedes the grid and toolbar among the
            // children; the quick-run dialog is added after them.
            m_cache.ID = "m_cache";
            Controls.Add(m_cache);
            base.CreateChildControls();

            m_quickRunNow.ID = "m_quickRunNow";
            this.Controls.Add(m_quickRunNow);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            this.EnsureChildControls();

            FilteredTaskDeviceSearchSelectProviderEx provider = new FilteredTaskDeviceSearchSelectProviderEx();
            // Limits the quick-run device picker to the task's filter collections when a task is
            // set; the field is tested directly because the Task property would throw.
            if (m_task != null)
            {
                provider.Filters = new Set<Guid>(this.Task.FilterCollectionGuids);
            }
            m_quickRunNow.DataProvider = provider;
            m_quickRunNow.ClientSideOnQuickRunNow = String.Format("{0}QuickRunNowItemSelected", this.ClientID);

            // Hooks the schedule button to the page's clean and dirty handlers; the enable and
            // disable functions they name are written in Render. The key includes ClientID, so
            // each instance registers its own copy.
            string enableDisableButtonsScript = String.Format(@"
            <script language='javascript'>
				addPageOnGoesCleanHandler('{0}_EnableScheduleButton()')
				addPageOnGoesDirtyHandler('{0}_DisableScheduleButton()')
			</script>",
                this.ClientID);

            this.Page.ClientScript.RegisterStartupScript(
                typeof(string), this.ClientID + "_EnableDisableButtons",
                enableDisableButtonsScript);

			if (this.Page.IsPostBack)
			{
				// If postback we'll execute the event handler ourselves--with a delay for the javascript to finish
				// evaluating
				StringWriter crapCodeToDeleteWhenWeFixDirtyHandlerLogic = new StringWriter();
				crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("<script>");
					crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("function executeDirtyHandlers()");
					crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("{");
						// The emitted function waits for window.m_basePageDirtyCtrl, retrying
						// every 300 ms while it is missing, then calls the dirty or the clean
						// handler once according to its dirty flag.
						crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("if(null != window.m_basePageDirtyCtrl)");
						crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("{");
							crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("if(m_basePageDirtyCtrl.dirty)");
								crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("g_pageOnGoesDirtyHandler();");
							crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("else");
								crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("g_pageOnGoesCleanHandler();");
						crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("}");
						crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("else");
						crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("{");
							crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("window.setTimeout('executeDirtyHandlers()', 300);");
						crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("}");
					crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("}");
					crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("executeDirtyHandlers();");
				crapCodeToDeleteWhenWeFixDirtyHandlerLogic.WriteLine("</script>");

				// The key is fixed rather than per instance, so only one copy is registered per
				// page however many controls are present.
				this.Page.ClientScript.RegisterStartupScript(typeof(string), "setDirtyClean", crapCodeToDeleteWhenWeFixDirtyHandlerLogic.ToString());
			}
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Visibility and dirty hooks are settled here, before base.OnPreRender selects the row
            // and registers the shared script.
            if (ShowQuickRunNow)
            {
                string quickRunDisableString = String.Format(@"
                <script language='javascript'>
				    addPageOnGoesCleanHandler('{0}_EnableQuickRunButton()')
				    addPageOnGoesDirtyHandler('{0}_DisableQuickRunButton()')
			    </script>",
                    this.ClientID);

                this.Page.ClientScript.RegisterStartupScript(
                    typeof(string), this.ClientID + "_EnableDisableQRButtons",
                    quickRunDisableString);

                m_buttonScheduleQuickRun.Visible = true;
            }
            else
            {
                m_buttonScheduleQuickRun.Visible = false;
            }

            // Rerun hooks and visibility follow the same pattern as quick run, keyed per instance
            // by ClientID.
            if (ShowRerunButton)
            {
                string rerunDisableString = String.Format(@"
				<script language='javascript'>
				    addPageOnGoesCleanHandler('{0}_EnableRerunButton()')
				    addPageOnGoesDirtyHandler('{0}_DisableRerunButton()')
			    </script>",
                    this.ClientID);

                this.Page.ClientScript.RegisterStartupScript(
                    typeof(string), this.ClientID + "_EnableDisableRRButtons",
                    rerunDisableString);

                m_buttonRerun.Visible = true;
            }
            else
            {
                m_buttonRerun.Visible = false;
            }

            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Children render first, then a script block defines, for each feature that is shown,
            // functions that call setEnabled on that button's client object. The format overload
            // of WriteLine turns the doubled braces into single ones, and these functions are what
            // the hooks from OnLoad and OnPreRender call.
            this.RenderChildren(writer);

            writer.WriteLine(@"<script language=""javascript"" type=""text/javascript"">");

            if (this.ShowScheduleButton)
            {
                writer.WriteLine(@"
					function {0}_EnableScheduleButton()
					{{
						window.{1}.setEnabled(true)
					}}
	                
					function {0}_DisableScheduleButton()
					{{
						window.{1}.setEnabled(false)
					}}
					",
                    this.ClientID,
                    this.m_buttonSchedule.ClientID);
            }

            if (ShowQuickRunNow)
            {
                writer.WriteLine(@"
					function {0}_EnableQuickRunButton()
					{{
						window.{1}.setEnabled(true)
					}}
	                
					function {0}_DisableQuickRunButton()
					{{
						window.{1}.setEnabled(false)
					}}
					",
                    this.ClientID,
                    this.m_buttonScheduleQuickRun.ClientID);
            }

            if (this.ShowRerunButton)
            {
                writer.WriteLine(@"
					function {0}_EnableRerunButton()
					{{
						window.{1}.setEnabled(true)
					}}
					
					function {0}_DisableRerunButton()
					{{
						window.{1}.setEnabled(false)
					}}
					",
                    this.ClientID,
                    this.m_buttonRerun.ClientID);
            }

            writer.WriteLine("</script>");

            // The script is skipped on callbacks. The cast requires the hosting page to be a
            // BrarezaPageInstanceCachePage, otherwise it throws InvalidCastException.
            if (!((BrarezaPageInstanceCachePage)this.Page).IsComponentArtCallback)
            {
                // The argument order must match this type's pagescript_nonlocalized placeholders,
                // which take a different list from the base class's script.
                writer.WriteLine(String.Format(
					_rm.GetString("pagescript_nonlocalized"),
					this.ClientID,
                    this.Toolbar.ClientID,
                    this.m_quickRunNow.ShowQuickRunNowFunction,
                    this.TaskItemGuid,
                    this.Grid.ClientSideGridObject,
					CsrfToken.FullToken));
            }
        }

        protected override void AddToolbarButtons()
        {
            // Clears the toolbar, puts the quick-run button first and then lets the base add the
            // rest. The quick-run button is always added, and OnPreRender decides whether it is
            // visible.
            this.Toolbar.ToolbarButtons.Clear();

            m_buttonScheduleQuickRun.ID = "m_buttonScheduleQuickRun";
            m_buttonScheduleQuickRun.LeftIconUrl = "/brareza/taskmanagement/images/quickrunnow.gif";
            m_buttonScheduleQuickRun.Text = Resources.GetString("quickRun");
            m_buttonScheduleQuickRun.ClientSideOnClick = String.Format("{0}ShowQuickRunNow();", this.ClientID);
            this.Toolbar.ToolbarButtons.Add(m_buttonScheduleQuickRun);

            base.AddToolbarButtons();
        }

        #region ITaskEditControl Members

        /// <summary>
        /// All three ITaskEditControl methods only store the task reference; none of them copies
        /// values into or out of the task.
        /// </summary>
        public virtual void SetTaskInstance(IBaseTask task)
        {
            m_task = task;
        }

        public virtual void SaveTaskValues(IBaseTask task)
        {
            m_task = task;
        }

        public virtual void ResetControl(IBaseTask task)
        {
            m_task = task;
            // EnsureChildControls only builds children that have not been built yet, so a reset
            // after creation does not rebuild buttons for the new task.
            EnsureChildControls();
        }

        public virtual string ControlDescription
        {
            get
            {
                // The description text comes from this type's resource manager.
                return _rm.GetString("taskStatus");
            }
        }

        #endregion
    }
}
