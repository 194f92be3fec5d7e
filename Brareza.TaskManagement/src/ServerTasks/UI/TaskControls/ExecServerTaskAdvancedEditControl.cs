using System;
using System.Runtime.InteropServices;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI;
using System.Web.UI.WebControls;
using Brareza.TaskManagement.UI.Exceptions;
using System.Globalization;
using System.Web.UI;
using Brareza.NS.Utilities;
using static Brareza.NS.Configuration.Core;

namespace Brareza.TaskManagement.ServerTasks.UI.TaskControls
{
	/// <summary>
	/// This advanced edit control contains generic elements that all tasks who inherit from IBaseServerTask require.
	/// This control has two main responsiblities: one, render the user interface, and two, populate and be able to use the
	/// knowledge that is contained in the Task in order to fill its user interface.
	/// </summary>
	[Guid("199d4381-ccb4-4674-a5e2-f324bc0497ea")]
	public class ExecServerTaskAdvancedEditControl : WebControl, INamingContainer, ITaskEditControl
	{
		/// <summary>
		/// Edits whether a server task is stopped after a maximum run time, and what that time is.
		/// </summary>
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ExecServerTaskAdvancedEditControl));
		private const int MinTaskExecutionAmountOfMinutes = 5;
		/// <summary>
		/// 2628000 minutes is about five years.
		/// </summary>
		private const int MaxTaskExecutionAmountOfMinutes = 2628000;

		#region CreateChildControls
		/// <summary>
		/// This is a protected member variable that contains the task that this edit control 
		/// is set to edit.
		/// </summary>
		[Obsolete("Since 7.5 SP1 the class member m_task is the type of interface IBaseServerTask not of IRemoteClientTask. Please cast to IRemoteClientTask if required, for custom operations.")]
		protected IBaseServerTask m_task;
		protected CheckBox m_checkEnforceKill = new CheckBox() {ID = "m_checkEnforceKill"};
		protected TextBox m_textKillMinutes = new TextBox() {ID = "m_textKillMinutes"};
		protected Label m_labelKillMinutes = new Label() {ID = "m_labelKillMinutes"};

		public ExecServerTaskAdvancedEditControl()
		{
			// Labels are set on Load and the client script is registered on PreRender, so both run
			// after the child controls exist.
			this.Load += new EventHandler(OnExecTaskAdvancedEditControlLoad);
			this.PreRender += new EventHandler(OnExecTaskAdvancedEditControlPreRender);
		}


		/// <summary>
		/// Create the UI for this control.
		/// This method can be overriden, enabling for easier creation of a control.
		/// </summary>
		protected override void CreateChildControls() 
		{	
			base.CreateChildControls();
			
			Table t = DotNetLib.UI.Web.TableHelper.Create("t", 1, 1, this.Controls);
			t.Width = Unit.Percentage(100);
			t.CellPadding = t.CellSpacing = 0;
			
			m_textKillMinutes.Width = Unit.Pixel(60);
			m_textKillMinutes.Attributes.Add("width", "60px");
			m_textKillMinutes.Style["margin-top"] = "10px";

			t.Rows[0].Cells[0].Controls.Add(m_checkEnforceKill);
			t.Rows[0].Cells[0].Controls.Add(m_textKillMinutes);
			t.Rows[0].Cells[0].Controls.Add(m_labelKillMinutes);

			// Derived controls add their own elements to the same table after the kill settings.
			OnCreateChildControls(t);
		}

		/// <summary>
		/// Allow derived classes to create their own control elements.
		/// </summary>
		/// <param name="t"></param>
		internal virtual void OnCreateChildControls(Table t)
		{
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.RenderChildren(writer);
		}
		#endregion

		#region Event Handlers
		internal virtual void OnExecTaskAdvancedEditControlLoad(object sender, EventArgs e)
		{
			this.EnsureChildControls();
			m_checkEnforceKill.Text = _rm.GetString("kill");
			m_labelKillMinutes.Text = _rm.GetString("killminutes");
		}

		internal virtual void OnExecTaskAdvancedEditControlPreRender(object sender, EventArgs e)
		{
			// Registered under the ClientID as its key, so each instance's script is added once
			// and the function name is unique per instance.
			Page.ClientScript.RegisterStartupScript(
				typeof (string),
				this.ClientID,
				string.Format(_rm.GetString("pagescript_nonlocalized"),
					this.ClientID, 
					m_checkEnforceKill.ClientID, 
					m_textKillMinutes.ClientID));

			// Calls the function named after this control's ClientID, which the registered startup
			// script has to define.
			m_checkEnforceKill.Attributes.Add("onclick", "javascript:" + this.ClientID + "KillCheckClicked()");

		}
		#endregion
	
		#region ITaskEditControl Members

		/// <summary>
		/// Sets the task this control edits.
		/// </summary>
		/// <param name="task">IBaseTask task</param>
		public void SetTaskInstance(IBaseTask task)
		{
			m_task = (IBaseServerTask)task;
		}

		/// <summary>
		/// Sets all properties of the control using the passed in task.
		/// </summary>
		/// <param name="task">IBaseTask task</param>
		public void ResetControl(IBaseTask task)
		{
			this.EnsureChildControls();
			m_task = (IBaseServerTask)task;
			m_checkEnforceKill.Checked = m_task.TaskKillProperties.KillAfterMaxMinutes;
			m_textKillMinutes.Text = m_task.TaskKillProperties.MaxRunTimeInMinutes.ToString(CultureInfo.InvariantCulture);

			OnResetControl();
		}

		internal virtual void OnResetControl()
		{
		}

		internal static bool IsAdvancedSettingsAllowed
		{
			get
			{
				return Settings.GetBool(VariableNameAdvancedSettings, false);
			}
		}

		internal const string VariableNameAdvancedSettings = "TaskServiceAdvancedSettingsAllowed";

		/// <summary>
		/// Saves all established properties from the UI to the passed in task.
		/// </summary>
		/// <param name="task">IBaseTask task</param>
		public void SaveTaskValues(IBaseTask task)
		{
            // A blank or invalid entry parses as 0; it is raised to 1 when advanced settings are
            // allowed, and rejected otherwise.
            int minutes = 0;
			int.TryParse(m_textKillMinutes.Text, out minutes);
			//first do validation
			if (m_checkEnforceKill.Checked)
			{
				// The flag is read from settings on every access and defaults to false.
				if (IsAdvancedSettingsAllowed)
				{
					//advanced settings are allowed, so any time of at least one minute is accepted
					minutes = Math.Max(minutes, 1);
				}
				else if (minutes < MinTaskExecutionAmountOfMinutes || minutes > MaxTaskExecutionAmountOfMinutes)
				{
					//boundary conditions of 5 minutes and 5 years 
					throw new UIValidationException(string.Format(_rm.GetString("invalidminutes"), 
						m_textKillMinutes.Text));
				}
			}

			// Validation runs before anything is written, so a rejected value leaves the task
			// unchanged.
			m_task = (IBaseServerTask)task;
			m_task.TaskKillProperties.KillAfterMaxMinutes = m_checkEnforceKill.Checked;

			// When the kill is switched off, the stored run time is left as it was.
			if (m_checkEnforceKill.Checked)
			{
				m_task.TaskKillProperties.MaxRunTimeInMinutes = minutes;
			}

			OnSaveTaskValues();
		}

		internal virtual void OnSaveTaskValues()
		{
		}

		public string ControlDescription
		{
			get
			{
				return _rm.GetString("controltitle");
			}
		}
		#endregion
	}
}
