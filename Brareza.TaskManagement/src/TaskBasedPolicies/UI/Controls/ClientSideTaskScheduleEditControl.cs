/*
 * Edits a client-side task schedule policy: the user picks a client task, fills in its input
 * parameters and sets a schedule, and saving writes all three into the policy as one task entry.
 * CreateChildControls builds and wires the picker, schedule and parameter controls, and
 * InitializeControls loads stored policy data into them through ReadScheduleData. Changing the
 * picker rebuilds the parameter control for the new task, and SavePolicyData gathers the values
 * back. When the policy is hierarchy managed, the picker and parameters are locked, and the
 * schedule stays editable only if its hierarchy-editable property is enabled.
 */
namespace Brareza.TaskManagement.TaskBasedPolicies.UI.Controls
{
	using Brareza.TaskManagement.TaskBasedPolicies.UI;
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using Brareza.NS;
	using Brareza.NS.Exceptions;
	using Brareza.NS.Utilities;
	using Brareza.TaskManagement;
	using Brareza.TaskManagement.UI.Exceptions;
	using Brareza.TaskManagement.UI.Controls;
	using Brareza.WebControls;
	using Brareza.TaskManagement.Common;
    using Brareza.TaskManagement.UI;
    using Brareza.DotNetLib.Collections;
    using Brareza.TaskManagement.UI.ParamControls;
    using Brareza.Common;
    using Brareza.NS.ItemManagement;
    using Brareza.DotNetLib;
    using Brareza.TaskManagement.UI.PolicyControls;
	
	[Guid("89e4cea8-451f-449d-83e2-f7360d679967")]
	public class ClientSideTaskScheduleEditControl : BaseTaskManagementPolicyEditControl
	{
        /// <summary>
        /// Parameter names passed as the filter to every TaskInputParameterCtrl.Initialize call in
        /// this class; the constructor adds the resources and completion-requirements names.
        /// </summary>
        protected List<string> m_paramNameFilter = new List<string>();

        /// <summary>
        /// Typed view of the base policy field; the cast throws InvalidCastException if m_policy
        /// holds any other policy type.
        /// </summary>
        public virtual ClientSideTaskSchedule Policy
		{
			get
			{
				return (ClientSideTaskSchedule)this.m_policy;
			}
		}

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            // Pushes the resulting base value to all three child controls, so disabling this
            // control locks picker, schedule and parameters together; OnLoad later sets them
            // individually for hierarchy-managed policies.
            set
            {
                base.Enabled = value;
                this.m_scheduleControl.Enabled = base.Enabled;
                m_taskPicker.Enabled = base.Enabled;
                m_taskInputControl.Enabled = base.Enabled;
            }
        }

        /// <summary>
        /// Created with the instance rather than in CreateChildControls, so the Enabled setter and
        /// OnLoad can reach them at any point in the page lifecycle.
        /// </summary>
        protected TaskPickerCtrl m_taskPicker = new TaskPickerCtrl();
        protected PolicyScheduleControl m_scheduleControl = new PolicyScheduleControl();
        protected TaskInputParameterCtrl m_taskInputControl = new TaskInputParameterCtrl();
        /// <summary>
        /// Shared resource manager for this control's localized strings, such as the picker's
        /// select text and the missing-task validation message.
        /// </summary>
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(ClientSideTaskScheduleEditControl));

        public ClientSideTaskScheduleEditControl()
        {
            m_paramNameFilter.Add(InputParamConstants.ResourcesParameterName);
            m_paramNameFilter.Add(InputParamConstants.CompletionRequirements);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The child controls must exist before their enabled state and the picker's selection
            // are used below.
            this.EnsureChildControls();

            bool isHierarchyManaged = ItemHelper.IsHierarchyManaged(m_policy.Guid);

            m_taskInputControl.Enabled = !isHierarchyManaged;
            m_taskPicker.Enabled = !isHierarchyManaged;
            // Example: a hierarchy-managed policy with HEP_SCHEDULE enabled leaves only the
            // schedule editable; an unmanaged policy leaves all three controls editable.
            this.m_scheduleControl.Enabled = (!isHierarchyManaged || (isHierarchyManaged && ItemHelper.IsHierarchyEditablePropertyEnabled(m_policy, ClientSideTaskSchedule.HEP_SCHEDULE)));

            

            //if the task is already pointed to, make sure the current user can view it
            if (Guid.Empty != m_taskPicker.SelectedTaskGuid.Guid)
            {
                // Loading the selected version lets the permission check run against the task
                // itself; a user who cannot view it gets a security exception instead of the page.
                IBaseTask task = (IBaseTask)VersionItem.GetVersion(m_taskPicker.SelectedTaskGuid);
                if (!task.UserCanView)
                {
                    throw new BrireRenSecurityException(
                        String.Format("The current user doesn't have permission to view the task with GUID {0}",
                                      m_taskPicker.SelectedTaskGuid));
                }
            }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            m_taskPicker.ID = "m_taskPicker";
            this.Controls.Add(m_taskPicker);
            // The picker offers only items implementing IClientTask and leaves out any that
            // implement IBaseJob.
            m_taskPicker.IncludeInterface = new NSInterfaceGuid(typeof(Brareza.TaskManagement.ClientTask.IClientTask).GUID);
            m_taskPicker.ExcludeInterface = new NSInterfaceGuid(typeof(Brareza.TaskManagement.Jobs.IBaseJob).GUID);
            m_taskPicker.SelectText = _rm.GetString("selectTask");

            this.m_scheduleControl.ID = "m_scheduleControl";
            this.Controls.Add(this.m_scheduleControl);
            // The schedule works in control-scheduling mode on local time, offers startup,
            // scheduled-time and schedule-window options with modifier checkboxes, and hides the
            // check-now button.
            this.m_scheduleControl.OperatingMode = PolicyScheduleModes.ControlScheduling;
            this.m_scheduleControl.ShowCheckNowButton = false;
            this.m_scheduleControl.ShowComputerStartupMenuOption = true;
            this.m_scheduleControl.ShowModifierCheckboxes = true;
            this.m_scheduleControl.ShowScheduledTimeMenuOption = true;
            this.m_scheduleControl.ShowScheduleWindowMenuOption = true;
            this.m_scheduleControl.TimeZoneSetting = TimeZoneSetting.Local;

            this.m_taskInputControl.ID = "m_taskInputControl";
            this.Controls.Add(this.m_taskInputControl);

            // Every change of the picker's selection reinitializes the parameter control through
            // OnTaskPickerChanged.
            this.m_taskPicker.Changed += new EventHandler(OnTaskPickerChanged);

        }

        /// <summary>
        /// Throws while the control is not yet on a page; the cast throws InvalidCastException if
        /// the page does not implement IPageDirtyControlPage.
        /// </summary>
        protected virtual PageDirtyControl FindPageDirtyControl()
        {
            if (this.Page == null)
            {
                throw new System.Exception("Cannot get page dirty control until this control is linked to the page");
            }
            return ((IPageDirtyControlPage)this.Page).PageDirtyControl;
        }


		protected virtual void OnTaskPickerChanged(object sender, EventArgs e)
        {
			// Marks the page dirty so the new, unsaved task choice is tracked.
			BrarezaPageInstanceCachePage.SetPageDirty(Page, true);
			ParameterValueCollection parameters = new ParameterValueCollection();
			if(m_taskInputControl.ParameterValues != null)
			{
				// Bind the changes on the controls into the collection
				parameters = m_taskInputControl.ParameterValues;
			}
			// Rebuilds the parameter control for the newly picked task, passing the current values
			// so matching entries can carry over; with none present an empty collection is passed.
			m_taskInputControl.Initialize(new TaskVersionGuid(m_taskPicker.SelectedTaskGuid.Guid), parameters, m_paramNameFilter);
        }

        protected override void InitializeControls()
        {
			// All initialization of the child controls is the loading of stored data done by
			// ReadScheduleData.
			ReadScheduleData();
		}

		/// <summary>
		/// Copies stored policy data into the child controls. Nothing happens without task data;
		/// the picker and parameters are set only for a non-empty stored task version, and schedule
		/// XML is loaded only when both Policy.Schedule and the entry's ScheduleXml are non-empty.
		/// SavePolicyData also calls it to restore locked values.
		/// </summary>
		private void ReadScheduleData()
        {

			string scheduleXml = string.Empty;

			if(Policy.HasTaskData)
			{
				TaskAndInputParametersEntry taskAndInputParams = Policy.TaskAndInputParameters;
				if(taskAndInputParams.TaskVersionGuid.IsNotEmpty())
				{
					IItem version = VersionItem.GetVersion(taskAndInputParams.TaskVersionGuid) ;

					// The picker is given the GUID of the loaded version item rather than the
					// stored task version GUID directly.
					m_taskPicker.SelectedTaskGuid = new NSItemGuid(version.Guid);
					m_taskInputControl.Initialize(taskAndInputParams.TaskVersionGuid, taskAndInputParams.InputParameters, m_paramNameFilter);
				}

				if(string.Empty != Policy.Schedule)
				{
					scheduleXml = taskAndInputParams.ScheduleXml;
				}
			}

			if(string.Empty != scheduleXml)
			{
				// Loads the stored XML into the schedule control's input document, which it uses
				// to show the saved schedule.
				m_scheduleControl.InputXml.LoadXml(scheduleXml);
			}
        }

        protected override void SavePolicyData()
        {

            bool isHierarchyManaged = ItemHelper.IsHierarchyManaged(m_policy.Guid);
            //if this policy is configured to manage settings via hierarchy, and scheduling is not enabled, then make sure the last-known data is read back
            if (isHierarchyManaged && !ItemHelper.IsHierarchyEditablePropertyEnabled(m_policy, ClientSideTaskSchedule.HEP_SCHEDULE))
            {
                // Reloads the stored task, parameters and schedule over whatever was posted, so
                // the values read below are the last-known ones and locked settings are not
                // overwritten.
                ReadScheduleData();
            }
            // A selected task GUID equal to Guid.Empty stops the save with a localized validation
            // error before anything is written to the policy.
            if (m_taskPicker.SelectedTaskGuid.Equals(Guid.Empty))
            {
                throw new UIValidationException(_rm.GetString("tasknotselected"));
            }

            TaskAndInputParametersEntry taskParams = new TaskAndInputParametersEntry();

            // The entry is built fresh from the current child control values each time, including
            // the schedule serialized to XML.
            taskParams.ScheduleXml = m_scheduleControl.ToXml().OuterXml;
            taskParams.TaskVersionGuid = new TaskVersionGuid(this.m_taskPicker.SelectedTaskGuid.Guid);
            taskParams.InputParameters = this.m_taskInputControl.ParameterValues;
                        
			// Stored under the policy's trigger GUID, replacing any entry already registered for
			// that trigger.
			this.Policy.RegisteredTasks[this.Policy.TriggerGuid] = taskParams;						
		}
		
		
		
        /// <summary>
        /// This control supplies no description text.
        /// </summary>
        public override string ControlDescription
        {
            get
            {
                return string.Empty;
            }
        }
	}
}
