using System;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.TaskManagement.Common;
using Brareza.DotNetLib;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.WebControls;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.TaskManagement.Data;
using Brareza.NS.Utilities;
using Brareza.DotNetLib.Logging;
using Brareza.NS.Security;

namespace Brareza.TaskManagement.UI.TaskControls
{
	/// <summary>
	/// Display a status page for the specified task instance (running or completed)
	/// This class is inherited by the SubInstance and Child grid status controls
	/// 
	/// Notes:
	///  This control is used for displaying the status of children and 
	///  subinstances.  
	///  In particular
	///  1. child instances and their children (subinstances)
	///  2. ad-hoc distributed tasks and their children (always instances, never subinstances)
	///  3. child instances of a taskserver task and their children (subinstances)
	/// </summary>
	[Guid("2a3939d9-0c3d-4989-95ec-743eba6d48ed")]
	public class ChildTaskInstanceStatusControl : FullPanel, INamingContainer
	{
		/// <summary>
		/// The Status Control.  
		/// This is the control that manages the display of the Child/subinstance Status
		/// </summary>
		protected IChildInstanceStatusGridControl m_gridControl = null;
		protected IChildInstanceStatusControl m_statusControl = null;
        protected IBaseTask m_task = null;
        protected ITaskExecutionInstance m_info = null;

        /// <summary>
        /// holds the task instance
        /// </summary>
		protected TaskInstanceGuid m_taskInstanceGuid = TaskInstanceGuid.EmptyInstance;

        public TaskInstanceGuid TaskInstanceGuid
        {
            get
            {
                return m_taskInstanceGuid;
            }
            set
            {
                m_taskInstanceGuid = value;
            }
        }

        /// <summary>
        /// Holds the task version
        /// </summary>
		protected TaskVersionGuid m_taskVersionGuid = TaskVersionGuid.EmptyTask;
        public TaskVersionGuid TaskVersionGuid
        {
            get
            {
                if (TaskVersionGuid.EmptyTask == m_taskVersionGuid)
                {
                    // The version guid is fetched once and cached; EmptyTask marks that it has not
                    // been loaded yet.
                    m_taskVersionGuid = TaskExecutionInstance.GetTaskVersionGuid(TaskInstanceGuid);
                }
   	            return m_taskVersionGuid;
            }
        }

        public IBaseTask Task
        {
            get
            {
                if (m_task == null)
                {
                    m_task = (IBaseTask)VersionItem.GetVersion(TaskVersionGuid);
                }
                return m_task;
            }
        }

		protected IChildInstanceStatusGridControl GridControl
		{
			get
			{
				if(m_gridControl == null)
				{
					// The grid control type is chosen by the instance's configured class guid and
					// must implement IChildInstanceStatusGridControl and derive from WebControl,
					// or the casts fail.
					m_gridControl = (IChildInstanceStatusGridControl)ClassActivator.CreateInstance(Info.TaskChildInstanceGridControl.Guid);
				}

				return m_gridControl;
		    }
		}

		protected WebControl GridWebControl
		{
			get
			{
				return (WebControl)GridControl;
			}
		}

		protected IChildInstanceStatusControl StatusControl
		{
			get
			{
				if(m_statusControl == null)
				{
					// Same rule as the grid: the configured class must implement
					// IChildInstanceStatusControl and be a WebControl.
					m_statusControl = (IChildInstanceStatusControl)ClassActivator.CreateInstance(Info.TaskChildInstanceStatusControl.Guid);
				}

				return m_statusControl;
			}
		}

		protected WebControl StatusWebControl
		{
			get
			{
				return (WebControl)StatusControl;
			}
		}

		/// <summary>
		/// The task instance, loaded on first use
		/// </summary>
		public ITaskExecutionInstance Info
		{
			get
			{
				if (m_info == null)
				{
					m_info = Task.LoadTaskInstance(TaskInstanceGuid);
				}

				return m_info;
			}
		}

		/// <summary>
		/// Name of the client side refresh function
		/// </summary>
		protected string ClientSideRefresh
		{
			get
			{
				return String.Format("{0}Refresh", ClientID);
			}
		}

        protected ToolbarControl m_toolbar = new ToolbarControl();
        protected SimpleVerticalSplitter verticalSplitter = new SimpleVerticalSplitter();
        protected InitializedViewControl m_initialized = new InitializedViewControl();

        protected string m_innerControlRefresh = "";

		/// <summary>
		/// hook up events
		/// </summary>
		public ChildTaskInstanceStatusControl()
		{
            Load += new EventHandler(ChildTaskInstanceStatusControl_Load);
            PreRender += new EventHandler(ChildTaskInstanceStatusControl_PreRender);
		}

		protected override void CreateChildControls()
		{

            base.CreateChildControls();

            Style["overflow"] = "auto";

            m_initialized.ID = "m_initialized";
            Controls.Add(m_initialized);

            verticalSplitter.ID = "verticalSplitter";
			// The left pane holds the toolbar and status summary at 305 pixels; the grid fills the
			// right pane.
			verticalSplitter.SplitterPosition = 305;
			verticalSplitter.SplitterWidth = 2;

            m_toolbar.ID = "m_toolbar";
			verticalSplitter.LeftSection.Controls.Add(m_toolbar);
		
            StatusWebControl.ID = "m_statusWebControl";
			// The guid is passed before the controls join the tree so their own lookups do not
			// fall back to the request.
			StatusControl.Initialize(TaskInstanceGuid);
			verticalSplitter.LeftSection.Controls.Add(StatusWebControl);

			GridWebControl.ID = "m_gridWebControl";
			GridControl.Initialize(TaskInstanceGuid);
			verticalSplitter.RightSection.Controls.Add(GridWebControl);

			Controls.Add(verticalSplitter);
		}

        /// <summary>
        /// This function manages the javascript foo to grab values of the task status control
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            writer.WriteLine("<script language=\"javascript\" type=\"text/javascript\">");
            // The closing script tag is part of this literal, so no separate closing WriteLine
            // follows.
            writer.WriteLine(@"
				function {0}()
				{{
					// refresh the status summary data
					{1}
				}}
				</script>
			", ClientSideRefresh, StatusControl.ClientSideRefresh);
        }

        /// <summary>
        /// This item first makes sure the child status/grid controls are all inited
        /// and then calls the initialize function of the grid/status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		void ChildTaskInstanceStatusControl_Load(object sender, EventArgs e)
		{
            // Child controls must exist before the toolbar is filled, because BuildToolbarButtons
            // adds to m_toolbar.
            EnsureChildControls();

            if( ! m_initialized.Initialized )
            {
                InitializeData( Info );
            }

            // Buttons are added on every Load, including postbacks.
            BuildToolbarButtons();
 		}

        void ChildTaskInstanceStatusControl_PreRender(object sender, EventArgs e)
        {
            // The query string version forces browsers to fetch a new copy when it changes.
            Page.ClientScript.RegisterClientScriptInclude("common.js", "/Brareza/TaskManagement/script/common.js?v=8.1.4511");
        }

		/// <summary>
		/// Given a resource name, returns a presentable href for that resource
		/// </summary>
		/// <param name="resourceName"></param>
		protected string CreateResourceUrl(string resourceName)
		{
			// go find the resource manager URL to let the user see details on that item
			string resourceManagerUrl = TaskExecutionInstance.GetResourceManagerUrl(TaskInstanceGuid);
			string linkHref = String.Format("<span class=\"BrarezaResourceTitleLink\"><a href='{0}' target='_blank'>{1}</a></span>",
				HttpUtility.HtmlAttributeEncode(resourceManagerUrl), HttpUtility.HtmlEncode(resourceName));

			return linkHref;
		}

		/// <summary>
		/// Build toolbar buttons for the control
		/// </summary>
		protected void BuildToolbarButtons()
		{
            ToolbarButtonControl button = new ToolbarButtonControl();
            button.ID = "refresh";
			button.Text = Resources.GetString("refresh");
			button.LeftIconUrl = "/Brareza/NS/Images/icn20Refresh.gif";
			// The refresh button calls the function Render emits, which in turn refreshes the
			// status summary.
			button.ClientSideOnClick = String.Format("{0}();", ClientSideRefresh);
			m_toolbar.ToolbarButtons.Add(button);
		}
		/// <summary>
		/// Initialize the instance into the controls
		/// </summary>
		/// <param name="info">The info, possible null</param>
		public void InitializeData( ITaskExecutionInstance info )
		{
		}
    }
}
