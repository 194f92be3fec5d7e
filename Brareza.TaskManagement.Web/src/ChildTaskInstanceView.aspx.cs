/*
 * Shows the status of one task execution instance, named by the TaskInstanceGuid query value, in a
 * dialog that only has a Close button. The instance Guid and the instance are resolved on first
 * use and cached in fields for the rest of the request. CreateChildControls titles the dialog with
 * the task version's name, using a resource string when that fails, and adds a
 * ChildTaskInstanceStatusControl for the instance. On a plain first request, OnLoad checks whether
 * all expected child instances still exist and sets IsPurged when some are missing.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.Common.UI;
using Brareza.DotNetLib;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.NS.Logging;
using Brareza.NS.UI;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Constants;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Controls;
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.WebControls;


namespace Brareza.TaskManagement.Web
{
	/// <summary>
	/// Page used to view a specific task instance.. much like an event.
	/// Users looking at a history list and clicking on a job instance, will see one of these..
	/// </summary>
	[Guid("d81801ac-e651-4bed-bd31-b8ceaa3d708e")]
	public class ChildTaskInstanceView : BrarezaPageInstanceCachePage
	{
		#region Controls
		protected HtmlForm mainForm;
		protected SectionLayoutControl m_createNewLayout;
		protected DialogTitleControl m_dialogTitle;
		protected PlaceHolder m_placeStatusControl;
		protected DialogBannerBottomControl m_okCancel;
		protected TaskManagementPersonalizationControl m_basePersonalization;
		#endregion

		protected ChildTaskInstanceStatusControl m_statusControl = new ChildTaskInstanceStatusControl();

		private TaskInstanceGuid _taskInstanceGuid;
        
		public TaskInstanceGuid TaskInstanceGuid
		{
			get
			{
				if( _taskInstanceGuid != null )
				{
					return _taskInstanceGuid;
				}
				else
				{
					string taskInstanceGuid = Page.Request.QueryString[ "TaskInstanceGuid" ];
					// Anything from the first '|' on is dropped, so "X|Y" becomes "X".
					int found = taskInstanceGuid.IndexOf( '|' );
					if( found > -1 )
					{
						taskInstanceGuid = taskInstanceGuid.Substring( 0, found );
					}
					return _taskInstanceGuid = new TaskInstanceGuid( taskInstanceGuid );
				}
			}
		}

		static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( ChildTaskInstanceView ) );

		ITaskExecutionInstance _taskInstance;

		ITaskExecutionInstance TaskInstance
		{
			get
			{
				if( _taskInstance != null )
				{
					return _taskInstance;
				}

				// An empty Guid yields null without a lookup; OnLoad then returns early, and
				// CreateChildControls falls into its catch and uses the fallback title.
				if( TaskInstanceGuid.IsEmpty() )
				{
					return null;
				}

				return _taskInstance = TaskExecutionInstance.GetTaskInstance( TaskInstanceGuid );
			}
		}

		protected override bool AutoReloadOnSessionTimeout 
		{
			get { return true; }
		}
		
		protected bool IsPurged { get; private set; }

		#region CreateChildControls
		/// <summary>
		/// Determine what to show based on query string paramater TaskInstanceGuid.
		/// </summary>
		protected override void CreateChildControls()
		{
			using( var profiler = CodeProfiler.StartProfiling( this, "CreateChildControls" ) )
			{
				base.CreateChildControls();

				// Any failure while resolving the instance or its version is logged as a warning,
				// and the generic title from _rm is used instead.
				try
				{
					var taskVersion = ( IBaseTask )VersionItem.GetVersion( TaskInstance.TaskVersionGuid );
					m_dialogTitle.Text = taskVersion.Name;
				}
				catch ( Exception e )
				{
					EventLog.ReportException( EventLog.SEVERITY_WARNING, "Failed to create task instance view.", e );
					m_dialogTitle.Text = _rm.GetString( "m_strings.ls.title" );
				}

				m_statusControl.ID = "m_statusControl";
				m_statusControl.TaskInstanceGuid = TaskInstanceGuid;
				m_placeStatusControl.Controls.Add( m_statusControl );

				// A close-only dialog: the button closes the window on the client without passing
				// a result.
				m_okCancel.ConfirmationControl.Type = PageConfirmationType.Close;
				m_okCancel.ConfirmationControl.ButtonClose.ClientSideOnClick = "return tmCommonCloseDialogWindow();";
			}
		}
		#endregion

		protected override void OnLoad( EventArgs e )
		{
			using( var profiler = CodeProfiler.StartProfiling( this, "OnLoad" ) )
			{
				base.OnLoad( e );

                // The child-count check runs only on a first, non-callback request that has an
                // instance to inspect.
                if( IsPostBack || IsCallback || IsComponentArtCallback || TaskInstance == null )
					return;

				TaskExecutionInstanceExtensions.TaskExecutionInstanceChildrenStatusInfo statusInfo =
					TaskExecutionInstanceExtensions.GetChildInstancesStatusInfo( TaskInstance );

				if( statusInfo == null )
					return;
				int childInstanceCount;
                // Returns early when every child exists; otherwise childInstanceCount holds the
                // number found, which the verbose message compares with statusInfo.CountTotal.
                if (TaskExecutionInstanceExtensions.AllChildInstancesExist(statusInfo, TaskInstance, out childInstanceCount))
				{
					return;
				}
				

				// IsPurged is set only here; it stays false on postbacks, callbacks and when the
				// status info is null.
				IsPurged = true;
				if( EventLog.IsVerbose )
					EventLog.ReportVerbose
						( "There are less child instances then expected for task: " + TaskInstance + "\n expected: " + statusInfo.CountTotal + ", found: " + childInstanceCount, "ChildTaskInstanceView" );
			}
		}

	}
}
