using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.UI;
using Brareza.TaskManagement.UI.Exceptions;
using Brareza.NS.Utilities;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security;
using Brareza.TaskManagement.ClientTask;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.ServerTasks;
using ParameterValueCollection=Brareza.DotNetLib.Collections.ParameterValueCollection;

namespace Brareza.TaskManagement
{
	/// <summary>
	/// Contains properities that help when  task to be run or when a task is to be scheduled
	/// </summary>
	[Serializable, Guid("a975a00d-04a0-46de-8d08-95fdf73603d9")]
	public class TaskExecutionHelper
	{
        #region Static fields
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof (TaskExecutionHelper));
        #endregion

		/// <summary>
		/// Default constructor
		/// </summary>
		public TaskExecutionHelper()
		{
		}

		/// <summary>
		/// Identification that will be stored in the ExecutedBy field in the Task Execution Instance  
		/// </summary>
		public string ExecutedBy
		{
			get { return m_executedBy; }
			set { m_executedBy = value; }
		}
		
		/// <summary>
		/// UserRoles that are used for processing input parameters on the task  
		/// </summary>
		public IList<string> UserRoles
		{
			get { return m_userRoles; }
			set { m_userRoles = value; }
		}
		
		/// <summary>
		/// The Active Task that the user wants to schedule or run
		/// </summary>
		public IBaseTask Task
		{
			get { return m_task; }
			set { m_task = value; }
		}
		
		/// <summary>
		/// A Dictionary of the input parameters for the task, if null, an empty dictionary will be created
		/// </summary>
		public ParameterValueCollection InputParameters
		{
			get
			{
				// Created on first read so callers can add parameters without assigning a
				// collection first.
				if (m_inputParameters == null)
				{
					m_inputParameters = new ParameterValueCollection();
				}
				return m_inputParameters;
			}
			set { m_inputParameters = value; }
		}

		
		/// <summary>
		/// A GuidCollection that identifies the resources that the user wants to run the task against
		/// </summary>
		public GuidCollection AssignedResources
		{
			get
			{
				// Created on first read, and from then on PreProcessTaskData sends the resources
				// parameter, even when the collection is empty.
				if (m_resources == null)
				{
					m_resources = new GuidCollection();
				}
				return m_resources;
			}
			set { m_resources = value; }
		}

		/// <summary>
		/// Whether the client should defy maintenance windows and all limits. This is only valid when executing client
		/// tasks
		/// </summary>
		public bool OverrideMaintenanceWindows
		{
			get { return m_overrideMaintenanceWindows; }
			set { m_overrideMaintenanceWindows = value; }
		}

		/// <summary>
		/// Indicate if the end user should be given the opportunity to defer or even cancel a task
		/// </summary>
		public bool AlertUser
		{
			get { return m_bAlertUser; }
			set { m_bAlertUser = value; }
		}

		/// <summary>
		/// Indicate whatext should be shown to the end user when alerting is enabled
		/// </summary>
		public string AlertUserPromptText
		{
			get { return m_alertUserText; }
			set { m_alertUserText = value; }
		}

		/// <summary>
		/// Indicate the maximum amount of time the user should be allowed to defer the task.
		/// </summary>
		public int AlertUserDeferMaxMinutes
		{
			get { return m_alertDeferMaxMinutes; }
			set
			{
				// The following cutoff seem reasonable.  Modify them if desired.
				if (value <= 5)
					m_alertDeferMaxMinutes = 5;
				else if (value <= 15)
					m_alertDeferMaxMinutes = 15;
				else if (value <= 30)
					m_alertDeferMaxMinutes = 30;
				else if (value <= 60)
					m_alertDeferMaxMinutes = 60; // 1 hour
				else if (value <= 2 * 60)
					m_alertDeferMaxMinutes = 2 * 60; // 2 hours
				else if (value <= 5 * 60)
					m_alertDeferMaxMinutes = 5 * 60; // 5 hours
				else if (value <= 12 * 60)
					m_alertDeferMaxMinutes = 12 * 60; // 12 hours
				else if (value <= 18 * 60)
					m_alertDeferMaxMinutes = 18 * 60; // 18 hours
				else
					m_alertDeferMaxMinutes = 24 * 60; // day
			}
		}


		/// <summary>
		/// Allows the specification of an override task name when the task is run or schedule.  This value can be empty if you want the name to be generated.
		/// </summary>
		public string TaskRunName
		{
			get { return m_taskRunName; }
			set { m_taskRunName = value; }
		}

		/// <summary>
		/// Allows the specification of a parent task when the task is run.
		/// This is used to establish a relationship between task instances
		/// </summary>
		public System.Guid ParentTaskInstanceGuid
		{
			get { return m_parentTaskInstanceGuid; }
			set { m_parentTaskInstanceGuid = value; }
		}


		/// <summary>
		/// Empty rather than null because PreProcessTaskData compares against string.Empty. A null
		/// here would never be replaced with the logged-in user.
		/// </summary>
		protected string m_executedBy = string.Empty;
		/// <summary>
		/// Null means roles were never given. PreProcessTaskData then fills in the current user's
		/// memberships, while an empty list is kept as it is.
		/// </summary>
		protected IList<string> m_userRoles;
		protected IBaseTask m_task;
		protected ParameterValueCollection m_inputParameters;
		protected GuidCollection m_resources;
		protected bool m_overrideMaintenanceWindows;

		protected bool m_bAlertUser;
		protected string m_alertUserText;
		/// <summary>
		/// Starts at 5 so that the value is already one of the allowed steps before the setter is
		/// ever called.
		/// </summary>
		protected int m_alertDeferMaxMinutes = 5;
		protected string m_taskRunName = string.Empty;
		protected System.Guid m_parentTaskInstanceGuid = System.Guid.Empty;

		/// <summary>
		/// Used to generate a name when creating a task
		/// </summary>
		/// <param name="schedule">specifies if the name should be "Schedule for task name", instead of "Run of task name"</param>
		protected virtual string GenerateTaskName(bool schedule)
		{
			if (schedule)
			{
// ReSharper disable AssignNullToNotNullAttribute
				return string.Format(_rm.GetString("scheduleTask"), Task.Name);
// ReSharper restore AssignNullToNotNullAttribute
			}
// ReSharper disable AssignNullToNotNullAttribute
			return string.Format(_rm.GetString("runTask"), Task.Name);
// ReSharper restore AssignNullToNotNullAttribute
		}


		/// <summary>
		/// This method will attempt to execute the task specified in the Task using the parameters specified
		/// </summary>
		/// <returns>An ITaskEcecutionInstance object describing the task that was executed</returns>
		public ITaskExecutionInstance RunTaskNow()
		{
			// setup everything that needs setting for this to run
			// this source can be used for both execute and schedule
			PreProcessTaskData();


			// put in something if it is blank
			if (string.Empty == TaskRunName)
			{
				TaskRunName = GenerateTaskName(false);
			}

			// execute the task
			var result = BaseTask.ExecuteTask(new TaskVersionGuid(Task.Guid), TaskRunName, ExecutedBy, ParentTaskInstanceGuid, JobNodeGuid.EmptyNode, InputParameters, UserRoles);

			return result;
		}
 
		internal void CheckUserPermissions()
		{
			// setup everything that needs setting for this to run
			// this source can be used for both execute and schedule
			PreProcessTaskData();


			// The task is loaded again from its version guid, so the check runs against the stored
			// item rather than the in-memory Task object.
			var task = VersionItem.GetVersion(new TaskVersionGuid(Task.Guid)) as IBaseTask;

			if (task == null)
				throw new Exception("The specified taskVersionGuid is not a valid IBaseTask item");


			// Only the parameters are checked here, without expansion; nothing is executed or
			// saved.
			task.ProcessPreExecuteInputParametersWithoutExpansion(InputParameters, UserRoles);
		}

		/// <summary>
		/// This method will create a TaskSchedule that is setup to run the task specified
		/// in the Task using the parameters specified
		/// </summary>
		/// <returns>The created schedule, it is created in the database by this method</returns>
		public TaskSchedule ScheduleTask(string scheduleXml, System.Guid sharedScheduleGuid)
		{
			var sched = new TaskSchedule();
			// A new schedule has IsCreated false, so ModifySchedule creates it in the database
			// before it is returned.
			ModifySchedule(sched, scheduleXml, sharedScheduleGuid);
			return sched;
		}

		/// <summary>
		/// This method will modify a TaskSchedule that is setup to run the task specified
		/// in the Task using the parameters specified, and then create or save it
		/// </summary>
		public void ModifySchedule(TaskSchedule sched, string scheduleXml, System.Guid sharedScheduleGuid)
		{
			// setup everything that needs setting for this to run
			// this source can be used for both execute and schedule
			PreProcessTaskData();

			// put in something if it is blank
			if (string.Empty == TaskRunName)
			{
				TaskRunName = GenerateTaskName(true);
			}

			// copy all the scheduling stuff into the schedule
			sched.Name = TaskRunName;
			sched.TaskToRunGuid = new TaskVersionGuid(Task.Guid);
			sched.TaskInputParameterValues = InputParameters;
			// Saving through this helper always re-enables the schedule, even one that was
			// disabled.
			sched.ScheduleEnabled = true;
			sched.SharedScheduleGuid = sharedScheduleGuid;

			// A shared schedule supplies its own timing, so any schedule XML passed in is dropped
			// and stored as empty.
			if (System.Guid.Empty == sharedScheduleGuid)
			{
				sched.ScheduleXml = scheduleXml;
			}
			else
			{
				sched.ScheduleXml = string.Empty;
			}

			sched.ExecutedBy = ExecutedBy;
			sched.UserRoles = UserRoles;

			// save it if needed
			if (sched.IsCreated == false)
			{
				sched.Create(Constants.Guids.Product);
			}
			else
			{
				sched.Save();
			}
		}


		/// <summary>
		/// Fills in the executing user, the user roles and the input parameters when they are missing, and adds the
		/// alert, maintenance window and resource parameters that the task needs.
		/// </summary>
		protected virtual void PreProcessTaskData()
		{
			//Create some the parameter lists and enum items
			if (Task == null)
			{
				throw new UIValidationException(Resources.GetString("pleaseSpecifyTask"));
			}

			// if there is no user, use the person that is logged in
			if (string.Empty == m_executedBy)
			{
				m_executedBy = SecurityContextManager.GetAuthenticationNameFromContext();
			}

			// if there are no user roles, that implies that they were not interested in specifying them initially, get the
			// user roles associated with the current identity
			if (m_userRoles == null)
			{
				m_userRoles = SecurityTrusteeManager.GetCurrentUserMemberships();
			}

			if (m_inputParameters == null)
			{
				m_inputParameters = new ParameterValueCollection();
			}

			// Alert parameters only apply to tasks that are both client tasks and jobs.
			if ((Task is IClientTask) && (Task is IBaseJob))
			{
				m_inputParameters[InputParamConstants.AlertUserParameterName] = AlertUser;
				if (AlertUser)
				{
					m_inputParameters[InputParamConstants.PromptTextParameterName] = AlertUserPromptText;
					m_inputParameters[InputParamConstants.MaxDeferTimeParameterName] = AlertUserDeferMaxMinutes;

					// The AllowCancel option isn't implemented (yet?).
					m_inputParameters[InputParamConstants.AllowCancelParameterName] = false;
				}
				else
				{
					// The prompt, defer and cancel entries are removed so that values from an
					// earlier run with alerts on do not linger in a reused collection.
					m_inputParameters.Remove(InputParamConstants.PromptTextParameterName);
					m_inputParameters.Remove(InputParamConstants.MaxDeferTimeParameterName);
					m_inputParameters.Remove(InputParamConstants.AllowCancelParameterName);
				}
			}

			if (Task is IClientTask)
			{
				if (OverrideMaintenanceWindows)
				{
					// Only true is ever stored. When the override is off, the key is removed
					// rather than set to false.
					m_inputParameters[InputParamConstants.OverrideMaintenanceWindowsParameterName] = true;
				}
				else if (m_inputParameters.ContainsKey(InputParamConstants.OverrideMaintenanceWindowsParameterName))
				{
					m_inputParameters.Remove(InputParamConstants.OverrideMaintenanceWindowsParameterName);
				}
			}


			// Resources are resolved at this point, so the task receives the merged list of
			// resources as it stands when it runs or is scheduled.
			if (m_resources != null)
			{
				m_inputParameters[InputParamConstants.ResourcesParameterName] = m_resources.ResolveMerged();
			}
		}

	}
}
