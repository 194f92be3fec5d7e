/*
 * An abstract grid of a task's instances that adds a current/archive view drop-down, a quick-run
 * button and dialog, and client script that enables or disables the schedule and quick-run buttons
 * as the page goes dirty or clean. Most members read Task, which throws until SetTaskInstance,
 * SaveTaskValues or ResetControl stores a task. This includes ShowScheduleButton and
 * ShowDeleteButton, which the base consults while creating child controls. Changing the drop-down
 * posts back, stores the index in the page instance cache and enables or disables the delete
 * button. Render writes the children, then the button functions, then the page script.
 */
namespace Brareza.TaskManagement.UI.TaskControls
{
	using System;
	using System.Data;
	using System.Resources;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	using Brareza.NS.Utilities;
	using Brareza.NS.ItemManagement;
	using Brareza.DotNetLib.UI.Web;
	using Brareza.TaskManagement.UI.Controls;
	using Brareza.TaskManagement.UI.VirtualWindows;
	using Brareza.TaskManagement.UI.DataProviders;
	using Brareza.WebControls;
	using Brareza.TaskManagement.Common;
	using Brareza.TaskManagement.ClientTask;
	using Brareza.Common.Collections.Generic;

	/// <summary>
	///	Summary description for TaskStatusControl.
	/// </summary>
	[Guid("49a13d77-4ab1-486c-b23a-9d8f3a2ffe42")]
	public abstract class TaskStatusControl :
		TaskInstanceGridControl,
		INamingContainer,
		ITaskEditControl
	{
		protected System.Web.UI.WebControls.Table m_tableView;


		/// <summary>
		/// EnsureChildControls makes sure m_dropView exists before its selection is read. Index 0
		/// is "current" in ResetControl's order, and any other index asks for hierarchy data.
		/// </summary>
		protected virtual bool UseHierarchyData
		{
			get
			{
				EnsureChildControls();
				return ( 0 != m_dropView.SelectedIndex );
			}
		}


		protected Label				m_labelView = new Label();
		protected DropDownList		m_dropView = new DropDownList();


		protected IBaseTask m_task = null;
		protected virtual IBaseTask Task
		{
			get
			{
				// The field is left null until a task is supplied, so reading Task earlier throws.
				if ( null == m_task )
					throw new Exception("Cannot access this property before SetTaskInstance has been called");
				return m_task;
			}
		}


		protected virtual bool HasAssignedResourcesParameter
		{
			get { return Task.InputParameters.ContainsKey(InputParamConstants.ResourcesParameterName); }
		}


		protected virtual bool IsClientTaskWithOneParam
		{
			get
			{
				// && binds tighter than ||, so this is HasAssigned && ((client task && count <= 2)
				// || count <= 1). For example, a client task with the resources parameter plus one
				// more gives 2 and true; a non-client task with the same two gives false.
				return HasAssignedResourcesParameter &&
					(Task is IClientTask && 2 >= Task.InputParameters.Count ||
					1 >= Task.InputParameters.Count);
			}
		}


		protected virtual bool ShowQuickRunNow
		{
			get { return IsClientTaskWithOneParam && ShowScheduleButton; }
		}


		protected ToolbarButtonControl		m_buttonScheduleQuickRun = new ToolbarButtonControl();
		protected QuickRunNowDialog			m_quickRunNow = new QuickRunNowDialog();
		protected PageInstanceCache			m_cache = new PageInstanceCache();


		/// <summary>
		/// This makes the schedule button, and through it the start-now and stop menu items, depend
		/// on the task, so Task must be set before child controls are built.
		/// </summary>
		protected override bool ShowScheduleButton
		{
			get{ return Task.UserCanRun; }
		}


		protected virtual bool ShowArchiveControls
		{
			get{ return true; }
		}


		protected override bool ShowDeleteButton
		{
			get{ return Task.UserCanDelete; }
		}


		protected override NSItemGuid TaskItemGuid
		{
			get{ return new NSItemGuid(Task.Guid); }
		}


		public TaskStatusControl()
		{
		}


		/// <summary>
		/// called to create the child controls
		/// </summary>
		protected override void CreateChildControls()
		{
			// The cache control keeps the "View" selection written by the drop-down handler.
			m_cache.ID = "m_cache";
			Controls.Add(m_cache);

			// The base adds the grid columns, then this class's AddToolbarButtons, then the
			// context menu.
			base.CreateChildControls();

			m_quickRunNow.ID= "m_quickRunNow";
			Controls.Add(m_quickRunNow);

			// Row 0's cells 0 and 1 below hold the label and the drop-down.
			m_tableView = TableHelper.Create("m_tableView", 2, 1, Controls);
					
			m_labelView.ID = "m_labelView";
			m_tableView.Rows[0].Cells[0].CssClass = "BrarezaTMLabel";
			m_tableView.Rows[0].Cells[0].Controls.Add(m_labelView);
			m_labelView.CssClass = "BrarezaTMLabel";
			
			m_dropView.ID = "m_dropView";
            m_tableView.Rows[0].Cells[1].Controls.Add(m_dropView);
			m_dropView.CssClass = "BrarezaTMLabel";

			Toolbar.MiddleControls.Add(m_tableView);

			// Each change posts back, so SelectedIndexChanged runs on the server.
			m_dropView.AutoPostBack = true;
			m_dropView.SelectedIndexChanged += new EventHandler(m_dropView_SelectedIndexChanged);
			
			return;
		}
		
		
		protected void m_dropView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			m_cache.Cache["View"] = m_dropView.SelectedIndex;

			// if its the archived data, disable the delete task button
			if( 1 == m_dropView.SelectedIndex )
			{
				// "buttonDelete" is the ID the base gives its delete button. The context menu is
				// then cut down to whatever entry sat at index 1. For example, when start-now and
				// details were both shown, that entry is details.
				foreach ( Control c in Toolbar.ToolbarButtons )
				{
					if(c is ToolbarButtonControl && c.ID == "buttonDelete")
					{
						(c as ToolbarButtonControl).Enabled = false;
					}
				}
			
				// and clear the context menu to leave the dividing line between drilldown and task
				MenuItemControl miBackup = (Grid.ContextMenu.DataProvider as BaseGridMenuProvider).MenuItems[1] as MenuItemControl;
				(Grid.ContextMenu.DataProvider as BaseGridMenuProvider).MenuItems.Clear();
				(Grid.ContextMenu.DataProvider as BaseGridMenuProvider).MenuItems.Add(miBackup);
			}
			else
			{
				// Any other view re-enables the delete button.
				foreach ( Control c in Toolbar.ToolbarButtons )
				{
					if(c is ToolbarButtonControl && c.ID == "buttonDelete")
					{
						(c as ToolbarButtonControl).Enabled = true;
					}
				}
			}
		}


		/// <summary>
		/// called when our server control is loaded into the page
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			EnsureChildControls();

			FilteredTaskDeviceSearchSelectProviderEx searchProvider = new FilteredTaskDeviceSearchSelectProviderEx();
			
			// With no task set, the quick-run search provider is left without collection filters.
			if (null != m_task)
			{
				searchProvider.Filters = new Set<Guid>(Task.FilterCollectionGuids);
			}
			
			m_quickRunNow.DataProvider = searchProvider;

			m_quickRunNow.ClientSideOnQuickRunNow = String.Format("{0}QuickRunNowItemSelected", ClientID);
			
			// These handlers call functions that Render writes only when ShowScheduleButton holds.
			string clientScript = String.Format(@"
            <script language='javascript'>
				addPageOnGoesCleanHandler('{0}_EnableScheduleButton()')
				addPageOnGoesDirtyHandler('{0}_DisableScheduleButton()')
			</script>",
				ClientID);
			
			// The key includes ClientID, so each instance registers its own handlers.
			Page.ClientScript.RegisterStartupScript(
				typeof(string), 
				ClientID + "_EnableDisableButtons",
				clientScript);

			if (!ShowArchiveControls)
			{
				m_labelView.Visible = false;
				m_dropView.Visible = false;
			}

			// On postback, the script polls every 300 ms until window.m_basePageDirtyCtrl exists,
			// then runs the dirty or clean handler so the buttons match the page state. Its key
			// does not vary, so one copy is registered per page.
			if (Page.IsPostBack)
			{
				StringWriter writer = new StringWriter();

				//generate a script that will cause the page.dirty to get re-updated when the toolbar comes back.
				writer.WriteLine("<script>");
				writer.WriteLine("function executeDirtyHandlers()");
				writer.WriteLine("{");
				writer.WriteLine("if(null != window.m_basePageDirtyCtrl)");
				writer.WriteLine("{");
				writer.WriteLine("if(m_basePageDirtyCtrl.dirty)");
				writer.WriteLine("g_pageOnGoesDirtyHandler();");
				writer.WriteLine("else");
				writer.WriteLine("g_pageOnGoesCleanHandler();");
				writer.WriteLine("}");
				writer.WriteLine("else");
				writer.WriteLine("{");
				writer.WriteLine("window.setTimeout('executeDirtyHandlers()', 300);");
				writer.WriteLine("}");
				writer.WriteLine("}");

				writer.WriteLine("executeDirtyHandlers();");
				writer.WriteLine("</script>");
				Page.ClientScript.RegisterStartupScript(typeof(string), "setDirtyClean", writer.ToString());
			}			
		}

		/// <summary>
		/// called when our server control is prepared for rendering
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			// Visibility is set before base.OnPreRender runs, and the quick-run handlers are
			// registered only when the button is shown.
			if(ShowQuickRunNow)
			{
				string	clientScript = String.Format(
					@"
                <script language='javascript'>
					addPageOnGoesCleanHandler('{0}_EnableQuickRunButton()')
					addPageOnGoesDirtyHandler('{0}_DisableQuickRunButton()')
				</script>",
					ClientID);
			
				Page.ClientScript.RegisterStartupScript(
					typeof(string), 
					ClientID + "_EnableDisableQRButtons",
					clientScript);

				m_buttonScheduleQuickRun.Visible = true;
			}

			else
			{
				m_buttonScheduleQuickRun.Visible = false;
			}

			base.OnPreRender (e);
		}		

		/// <summary>
		/// renders to the output stream
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Only the children are rendered; no wrapping tag is written for this control.
			RenderChildren (writer);

			// write the functions that enable and disable the toolbar buttons
			writer.WriteLine(@"<script language=""javascript"" type=""text/javascript"">");

			if(ShowScheduleButton)
			{
				// This is TextWriter's format overload: {{ }} give the JavaScript braces, {0} is
				// this control's ClientID and {1} is the button's client object. The names match
				// those registered in OnLoad.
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
					ClientID, m_buttonSchedule.ClientID);
			}

			if(ShowQuickRunNow)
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
					ClientID, m_buttonScheduleQuickRun.ClientID);
			}
			writer.WriteLine("</script>");

			// During a ComponentArt callback only grid data is returned, so the page script is
			// skipped.
			if (!((BrarezaPageInstanceCachePage)Page).IsComponentArtCallback)
			{
				writer.WriteLine(String.Format(_rm.GetString("pagescript_nonlocalized"),
					ClientID, 
					Toolbar.ClientID,
					m_quickRunNow.ShowQuickRunNowFunction,  
					TaskItemGuid, 
					Grid.ClientSideGridObject,  
					CsrfToken.FullToken));
			}
		}
		
		
	    /// <summary>
		/// Adds component toolbar buttons
		/// </summary>
		protected override void AddToolbarButtons()
		{
			// Clearing first puts the quick-run button at the front. The base then adds schedule,
			// details, a separator and delete, each only if its Show flag allows.
			Toolbar.ToolbarButtons.Clear();

			// quick run button
			m_buttonScheduleQuickRun.ID = "m_buttonScheduleQuickRun";
			m_buttonScheduleQuickRun.LeftIconUrl = "/brareza/taskmanagement/images/quickrunnow.gif";
			m_buttonScheduleQuickRun.Text = Resources.GetString("quickRun");
			m_buttonScheduleQuickRun.ClientSideOnClick = String.Format("{0}ShowQuickRunNow();", ClientID);
			Toolbar.ToolbarButtons.Add(m_buttonScheduleQuickRun);
			base.AddToolbarButtons();
		}


		/// <summary>
		/// Sets the task this control displays
		/// </summary>
		/// <param name="task"></param>
		public virtual void SetTaskInstance(IBaseTask task)
		{
			// This only stores the task; the controls are not rebuilt.
			m_task = task;
		}


		/// <summary>
		/// Stores the task this control displays
		/// </summary>
		/// <param name="task"></param>
		public virtual void SaveTaskValues(IBaseTask task)
		{
			// This stores the task in the same way as SetTaskInstance.
			m_task = task;
		}

		
		public virtual void ResetControl(IBaseTask task)
		{
			// The task is stored before EnsureChildControls, because building the children reads
			// Task.
			m_task = task;
			EnsureChildControls();

			m_labelView.Text = Resources.GetString("view");
			m_labelView.CssClass = "BrarezaTMButton";
			// Clearing first avoids duplicate entries when the control is reset again. The add
			// order fixes index 0 as current and 1 as archive, which the change handler and
			// UseHierarchyData rely on.
			m_dropView.Items.Clear();
			m_dropView.Items.Add(Resources.GetString("current"));
			m_dropView.Items.Add(Resources.GetString("archive"));
			m_dropView.CssClass = "BrarezaTMButton";
		}


        public virtual string ControlDescription
		{
			get
			{
				return _rm.GetString("taskStatus");
			}
		}
  
		private static readonly BrarezaResourceManager _rm = 
			BrarezaResourceManager.GetResourceManager(typeof (TaskStatusControl));
	}
}
