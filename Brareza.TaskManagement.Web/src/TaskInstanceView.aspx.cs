/*
 * A dialog page that shows the status of one task instance. The instance guid comes from the query
 * string, cut at the first '|', and both the guid and the loaded instance are cached in fields
 * after their first read. CreateChildControls sets up the OK button, builds a detail container
 * into a placeholder and sets the dialog title. If any step fails, it still tries to build the
 * title and posts a status message chosen by the exception type.
 */
using System;
using System.Data;
using System.Globalization;
using System.Resources;
using Brareza.DotNetLib;
using Brareza.DotNetLib.UI.WebControls;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.WebControls;

namespace Brareza.TaskManagement.Web
{
	/// <summary>
	/// Show status of a task instance.
	/// </summary>
	[System.Runtime.InteropServices.Guid("64989c85-e7bb-4576-b467-173a483d116e")]
	public class TaskInstanceView : Brareza.TaskManagement.UI.BrarezaPageInstanceCachePage
	{
		/// <summary>
		/// Built and added to the page in CreateChildControls, not declared in the markup.
		/// </summary>
		protected Brareza.TaskManagement.UI.TaskControls.TaskInstanceDetailControlContainer m_statusControl;

		private static readonly NS.Utilities.BrarezaResourceManager _rm = NS.Utilities.BrarezaResourceManager.GetResourceManager(typeof(TaskInstanceView));
		private Brareza.TaskManagement.Common.TaskInstanceGuid _taskInstanceGuid;
		private ITaskExecutionInstance _taskInstance;

		/// <summary>
		/// Takes the text before the first '|'. For example, "abc|xyz" becomes "abc", and a value
		/// with no '|' is used whole. If the TaskInstanceGuid parameter is absent, the IndexOf call
		/// throws, which reaches CreateChildControls through TaskInstance.
		/// </summary>
		private Brareza.TaskManagement.Common.TaskInstanceGuid TaskInstanceGuid
		{
			get
			{
				if (_taskInstanceGuid != null)
				{
					return _taskInstanceGuid;
				}
				string guid = Request.QueryString["TaskInstanceGuid"];
				int pos = guid.IndexOf('|');
				if (pos > -1)
				{
					guid = guid.Substring(0, pos);
				}
				return _taskInstanceGuid = new Brareza.TaskManagement.Common.TaskInstanceGuid( guid );
			}
		}

		/// <summary>
		/// Caches only a non-null result. A null from GetTaskInstance is fetched again on the next
		/// read.
		/// </summary>
		private ITaskExecutionInstance TaskInstance
		{
			get
			{
				if (_taskInstance != null)
				{
					return _taskInstance;
				}
				return _taskInstance = TaskExecutionInstance.GetTaskInstance(TaskInstanceGuid);
			}
		}

		protected System.Web.UI.HtmlControls.HtmlForm mainForm;
		protected SectionLayoutControl m_createNewLayout;
		protected Brareza.WebControls.DialogTitleControl m_dialogTitle;
		protected Brareza.WebControls.StatusPanelControl m_statusPanel;
		protected System.Web.UI.WebControls.PlaceHolder m_placeTaskStatusControl;
		protected Brareza.TaskManagement.UI.Controls.DialogBannerBottomControl m_okCancel;
		protected Brareza.TaskManagement.UI.Controls.TaskManagementPersonalizationControl m_basePersonalization;

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Clears old messages first, so only messages from this load are shown.
			m_statusPanel.RemoveAllMessages();

			m_okCancel.ConfirmationControl.Type = PageConfirmationType.Ok;
			m_okCancel.ConfirmationControl.ButtonClose.ClientSideOnClick = "return tmCommonCloseDialogWindow();";
			// Besides the client-side close script, the server-side ClickClose event clears the
			// status panel.
			m_okCancel.ConfirmationControl.ClickClose += new EventHandler(ConfirmationControl_ClickClose);

			// Declared outside the try so the catch can still use an instance that loaded before a
			// later step failed, both for the title and for the log text.
			ITaskExecutionInstance instance = null;
			try
			{
				instance = TaskInstance;
				m_statusControl = new Brareza.TaskManagement.UI.TaskControls.TaskInstanceDetailControlContainer();
				this.m_statusControl.ID = "m_statusControl";
				this.m_statusControl.Initialize(instance);
				this.m_placeTaskStatusControl.Controls.Add(this.m_statusControl);
				m_dialogTitle.Text = BuidlDialogTitle(instance);
			}
			catch (Exception e)
			{
				// BuidlDialogTitle catches its own errors only after the first resource lookup.
				// This outer try falls back to the plain title resource if that lookup throws.
				try
				{
					m_dialogTitle.Text = BuidlDialogTitle(instance);
				}
				catch
				{
					m_dialogTitle.Text = _rm.GetString(@"m_strings.ls.title");
				}
				// Types are compared exactly, so a subclass of either exception goes to the
				// generic branch. A not-found instance is shown as a success summary and is not
				// logged.
				if (e.GetType() == typeof(Brareza.TaskManagement.Data.TaskExecutionInstanceNotFoundException))
				{
					// just the instance, no details
					m_statusPanel.AddMessage(Resources.GetString("instanceOnlySummary"), StatusType.Success);
				}
				else if (e.GetType() == typeof(Brareza.TaskManagement.Common.Execution.Exceptions.InvalidTaskInstanceOutputDataException))
				{
					NS.Logging.EventLog.ReportException("An exception occurred loading task instance output data " + ((object)instance != null ? instance.NameInstanceGuid() : "<null>"), e);
					m_statusPanel.AddMessage(Resources.GetString("msgInvalidInstanceOutputData"), StatusType.Error);
				}
				else
				{
					NS.Logging.EventLog.ReportException("An exception occurred loading task instance " + ((object)instance != null ? instance.NameInstanceGuid() : "<null>"), e);
					m_statusPanel.AddMessage(Resources.GetString("msgInstanceLoadingFailed"), StatusType.Error);
				}
			}
		}

		/// <summary>
		/// Handles the server-side close by clearing the status panel.
		/// </summary>
		private void ConfirmationControl_ClickClose(object sender, System.EventArgs e)
		{
			m_statusPanel.RemoveAllMessages();
		}

		/// <summary>
		/// Uses the device name from the cache, or the guid's string form when the cache returns
		/// null.
		/// </summary>
		static private string NameOrGuid(ref System.Guid guid)
		{
			return TaskTargetDeviceCache.ResolveTaskTargetDeviceName(ref guid, null) ?? guid.ToString();
		}
		/// <summary>
		/// Produces "{title}  ({target} - {time})". The target is the device name, the guid text,
		/// or the "unknown" resource when the resource guid is empty. The time is the start time in
		/// the UI culture, or the status text when StartTime is DateTime.MinValue.
		/// </summary>
		static private string BuidlDialogTitle(ITaskExecutionInstance instance)
		{
			string title = _rm.GetString("m_strings.ls.title");
			if (instance == null)
				return title;
			
			try
			{
				System.Guid targetGuid = instance.ResourceGuid.SafeGuid();
				string targetText = targetGuid != System.Guid.Empty ? NameOrGuid(ref targetGuid) : null;
				string target = targetText ?? Resources.GetString("unknown");
				System.DateTime startTime = instance.StartTime;
				string time = startTime > System.DateTime.MinValue ? startTime.ToString(CultureInfo.CurrentUICulture) : TaskExecutionInstance.GetInstanceStatusText( instance.InstanceStatus );
				title = string.Format("{0}  ({1} - {2})", title, target, time );
			}
			catch (System.Exception e)
			{
				// Any failure after the base title was read is logged as a warning, and the plain
				// title is returned.
				NS.Logging.EventLog.ReportException( NS.Logging.EventLog.SEVERITY_WARNING, "Failed to build dialog title for task instance, using default", e );
			}
			return title;
		}
	}
}
