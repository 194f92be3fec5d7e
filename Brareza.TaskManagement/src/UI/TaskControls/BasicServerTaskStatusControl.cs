using System;
using System.Resources;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.TaskControls;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Common;
using System.Text;
using Brareza.DotNetLib.Collections;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Common.Data;
using System.Collections.Generic;
using System.Linq;

namespace Brareza.TaskManagement.UI.TaskControls
{
    /// <summary>
    /// Server task status control shown in transaction's run details page under
    /// the heading "Task Status".  
    /// </summary>
    [Guid("d00997c8-6fe1-4067-b555-b6864df4ca27")]
    public class BasicServerTaskStatusControl : WebControl, ITaskStatusDetailControl
    {
		/// <summary>
		/// Shows the status, return code, times, events and either the error or the progress of one
		/// task run.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(BasicServerTaskStatusControl));


		/// <summary>
		/// this instance guid of this task; used to build some of exception view for certain 
		/// task status is unrecognized.
		/// </summary>
		protected TaskInstanceGuid TaskInstanceGuid{get{return m_info.TaskInstanceGuid;}}

		/// <summary>
		/// The task data of this TaskControl
		/// </summary>
		protected ITaskExecutionInstance TaskInstance{get{return m_info;}}

		/// <summary>
		/// The true task of this taskcontrol, loaded from the store 
		/// the first time it is asked for.
		/// </summary>
		protected IBaseTask Task
		{
			// Loaded on first use and cached in m_task for the life of this control.
			get
			{
				if (m_task == null)
				{
					m_task = (IBaseTask)VersionItem.GetVersion(TaskInstance.TaskVersionGuid);
				}
				return m_task;
			}
		} 

		/// <summary>
		/// The true task.
		/// </summary>
		protected IBaseTask m_task = null;

		/// <summary>
		/// The task run data this TaskControl is associated to.
		/// </summary>
		protected ITaskExecutionInstance m_info;

		/// <summary>
		/// Whether or not to show error messages as-is or indirectly.
		/// </summary>
		protected bool m_bShowRawExceptionAlways;

		/// <summary>
		/// Whether or not to show error messages as-is or indirectly.
		/// </summary>
		public bool ShowRawExceptionAlways
		{
			get
			{
				return m_bShowRawExceptionAlways;
			}
			set
			{
				m_bShowRawExceptionAlways = value;
			}
		}

		/// <summary>
		/// When the run has an exception, the error view replaces the progress message; the two are
		/// never shown together.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			//Header where we show status, returncode and 
			//time information.
			WriteStatusHeader(writer);

			//Display task data
			if (TaskInstance.RawException != null
				|| TaskInstance.ExceptionType != null)
			{
				BuidExceptionDisplay(writer);
			}
			else
			{
				GetStatusMessage(writer);
			}

			RenderChildren(writer);
		}

		/// <summary>
		/// writes html to provide a visual representation of how a task 
		/// has reported it current status.
		/// </summary>
		/// <param name="sw"></param>
		protected virtual void WriteStatusHeader(HtmlTextWriter sw)
		{
			// Return code, end time and duration only exist once the run has succeeded or failed;
			// until then they show "n/a".
			string na = _rm.GetString("na");
			string returncode = na;

			string startTime = na;

			string endTime = na;
			string duration = na;
			if (TaskInstance.IsSucceededOrFailed())
			{
				returncode = TaskInstance.ReturnCode.ToString(CultureInfo.InvariantCulture);
				endTime = TaskInstance.EndTime.ToString(CultureInfo.CurrentUICulture);
				TimeSpan elapsedTime = TaskInstance.EndTime - TaskInstance.StartTime;
				// Runs over 60 seconds show whole minutes and the leftover seconds, so 125 seconds
				// gives 2 and 5; shorter runs give seconds alone.
				duration = elapsedTime.TotalSeconds > 60d ?
					string.Format(_rm.GetString("minutesTimeFormat"), Convert.ToInt32(Math.Floor(elapsedTime.TotalMinutes)), elapsedTime.Seconds) :
					string.Format(_rm.GetString("secondsTimeFormat"), elapsedTime.Seconds);
			}
			// The start time is shown for any run that has started, including one still running.
			if (TaskInstance.InstanceStatus != TaskInstanceStatus.NotYetRun)
			{
				startTime = TaskInstance.StartTime.ToString(CultureInfo.CurrentUICulture);
			}

			//get the instance status from the runtime
			string status = TaskExecutionInstance.GetInstanceStatusText(TaskInstance.InstanceStatus);

			//prep html for a two column, row~X, table
			sw.Write("<table width='100%' cellpadding='0' cellspacing='0'>");

			//status line html
			sw.WriteLine(
				"<tr><td width='1'><span><nobr>{0}</nobr></span></td><td><span>{1}</span></td></tr>",
				_rm.GetString("status"),
				status);

			//returncode line html
			sw.WriteLine(
				"<tr><td width='1'><span><nobr>{0}</nobr></span></td><td><span>{1}</span></td></tr>",
				_rm.GetString("returncode"),
				returncode);

			//blank spacer html
			sw.WriteLine(
				"<tr><td width='1'><span><nobr>&nbsp;</nobr></span></td><td><span>&nbsp;</span></td></tr>");

			// Rows are start time, each event in order, then end time and run time; the capacity
			// of Count plus 3 leaves room for these fixed rows.
			List<InstanceIntermediateEvent> events = TaskInstance.IntermediateEvents;
			List<Pair<string, string>> timestampDisplay = new List<Pair<string, string>>(events.Count + 3)
				{new Pair<string, string>(_rm.GetString("startTime"), startTime)};
			// Event text is HTML-encoded because it is written straight into the markup.
			timestampDisplay.AddRange(events.Select(
				(nextEvt)=>
					new Pair<string, string>(HttpUtility.HtmlEncode(nextEvt.EventText), 
					nextEvt.EventTime.ToString(CultureInfo.CurrentUICulture))
				));
			timestampDisplay.Add(new Pair<string,string>(_rm.GetString("endTime"), endTime));
			timestampDisplay.Add(new Pair<string,string>(_rm.GetString("runTime"), duration));

			foreach (Pair<string, string> pair in timestampDisplay)
			{
				sw.WriteLine(
					"<tr><td width='1'><span><nobr>{0}</nobr></span></td><td><span>{1}</span></td></tr>",
					string.Format(Common.LocalizedTaskText.Resources.GetString("tableColumnItem"), pair.First), pair.Second);

			}

			sw.Write("</table><br>");
		}

		/// <summary>
		/// writes html to display error text to the user based on whether the
		/// exception is known by the runtime -or- defined by the control.
		/// </summary>
		/// <param name="sw"></param>
		protected virtual void BuidExceptionDisplay(HtmlTextWriter sw)
		{
			// The exception message is encoded; the raw exception is shown only when
			// ShowRawExceptionAlways is set or the exception is not a known one.
			sw.WriteLine("<table style=\"width: 100%\" cellpadding=\"0\" cellspacing=\"0\">");
			sw.WriteLine(
				"<tr><td><span style=\"color: red;\">{0}</span></td></tr>",
				HttpUtility.HtmlEncode(TaskInstance.ExceptionMessage));

			sw.WriteLine("<tr><td>&nbsp;</td></tr>");

			if (m_bShowRawExceptionAlways
				|| TaskInstance.IsKnownException == false)
			{
				// The ClientID prefix keeps the Top and Bottom element IDs distinct when several
				// of these controls are on one page.
				sw.WriteLine("<tr><td><span style=\"color: red;\"><div id=\"{0}Top\" style=\"display:block\"><a href=\"#\" onclick=\"javascript: document.getElementById('{0}Top').style.display='none'; document.getElementById('{0}Bottom').style.display='block'; return false;\">{1}</a></div></span></td></tr>",
					this.ClientID,
					_rm.GetString("showException"));
				sw.WriteLine("<tr><td><span style=\"color: red;\"><div id=\"{0}Bottom\" style=\"display:none\">{1}</div></span></td></tr>",
					this.ClientID,
					HttpUtility.HtmlEncode(TaskInstance.RawException));
			}
			
			// End table
			sw.WriteLine("</table>");
		}
	
		/// <summary>
		/// writes out html that displays the task instance's current Progress 
		/// </summary>
		/// <param name="sw"></param>
		protected virtual void GetStatusMessage(HtmlTextWriter sw)
		{
			// Green for completed states, red for failed or timed out, blue for every other
			// status.
			string status = TaskInstance.Progress;
			
			//Style 
			string css;
			switch (TaskInstance.InstanceStatus)
			{
				case TaskInstanceStatus.Completed:
					css = "color: green;";
					break;
				case TaskInstanceStatus.ServerCompleted:
					css = "color: green;";
					break;
				case TaskInstanceStatus.ClientCompleted:
					css = "color: green;";
					break;
				case TaskInstanceStatus.Failed:
					css = "color: red;";
					break;
				case TaskInstanceStatus.Timedout:
					css = "color: red;";
					break;
				default:
					css = "color: blue;";
					break;
			}

			sw.Write("<span style='{0}'>{1}</span>", css, HttpUtility.HtmlEncode(status));
		}

		#region ITaskStatusDetailControl Members

        /// <param name="info"></param>
		public virtual void Initialize(ITaskExecutionInstance info)
		{
			// Must be called before Render, since every TaskInstance read goes through m_info.
			m_info = info;
		}
		#endregion
	}
}
