using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Resources;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.Diagnostics.Utility;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.DotNetLib.Data;
using Brareza.DotNetLib.Logging;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.Profiling.CodeProfiling;
using Brareza.Profiling.Support;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.ClientTask.Data;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Brareza.TaskManagement.Exceptions;
using Brareza.TaskManagement.Jobs;
using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.ServerTasks;


namespace Brareza.TaskManagement.Data
{
	/// <summary>
	/// This TaskExecutionInstance is used by client tasks (or jobs) to
	///  read/write status, results and output properties.
	/// </summary>
	[Guid("bc830152-e732-40dc-b8bb-7e41fff530ea")]
	public abstract class TaskExecutionInstance : BaseTaskExecutionInstance, ITaskExecutionInstanceV2
	{

		private const string LogCategory = "TaskExecutionInstance";
		private const char DelimiterComma = ',';
		private const char DelimiterHex1 = '\u0001';
		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TaskExecutionInstance));
		#region Members

		// Stored in Instance data table
		protected DateTime m_endTime = DateTime.MinValue;
		protected DateTime m_startTime = DateTime.MinValue;
		protected string m_executedBy = string.Empty;
		protected DateTime m_createTime = DateTime.MinValue;
		protected string m_lastEventType = string.Empty;
		protected DateTime m_lastEventTime = DateTime.MinValue;
		protected bool m_bLastEventInfoLoaded;

		// Newer data points
		protected int m_childInstancesFailed;
		protected int m_childInstancesRunning;
		protected int m_childInstancesNotStarted;
		protected int m_childInstancesSucceeded;
		protected int m_childInstancesStopRequested;
		protected int m_childInstancesReplicated;
		protected string m_exceptionMessage;
		protected bool m_bIsKnownException = true;     // If the exception type is not known, a message will be returned telling the user to look at the exception text
		protected List<InstanceIntermediateEvent> m_intermediateEvents;

		// Holds the TaskServer where the TaskInstance ran
		protected BrarezaResourceGuid m_taskServerGuid = BrarezaResourceGuid.EmptyResource;

		// Source Notification Server type guid (for inventory) and URL (for smart ns)
		protected Guid m_sourceNS = Guid.Empty;
		protected string m_sourceNSWeb = string.Empty;

		// Obsolete
		[Obsolete("Instances can no longer be loaded from inventory.")]
		private bool m_bIsInventory = false;

		// Default starttime.  Not saved in database.
		internal DateTime DefStartTime = DateTime.Now;

		/// <summary> 
		///  m_bChildInstanceCountsLoaded is true when LoadChildExecutionCounts has been called.
		/// </summary>
		protected bool m_bChildInstanceCountsLoaded = false;

		// To speed data load, don't load output props immediately
		[Obsolete("This option is no longer used.  Data is always loaded minimal and then expanded on demand.")]
		protected bool m_bLoadMinimalData = false;

		protected bool m_bJobNodeGuidLoaded;
		protected bool m_bParentTaskInstanceGuidLoaded;

		#endregion

		public TaskExecutionInstance()
		{
		}

		#region Public Properties

		public abstract TaskInstanceDetailControlClassGuid TaskInstanceStatusDetailControl { get; }
		public abstract TaskChildInstanceGridClassGuid TaskChildInstanceGridControl { get; }
		public abstract TaskChildInstanceStatusClassGuid TaskChildInstanceStatusControl { get; }

		/// <summary>
		/// Note: Only ClientTaskInstances should have a job node
		///  Normal server tasks can be executed with parent-child relationships. They can also be
		///  executed by jobs with Job node GUIDs.
		/// </summary>
		public override JobNodeGuid JobNodeGuid
		{
			get
			{
				if (false==m_bJobNodeGuidLoaded)
				{
					LoadJobNodeGuid();
				}
				return m_jobNodeGuid;
			}
		}

		/// <summary>
		/// Get the TaskInstanceGuid of the parent of this task instance.
		///  Typically the parent is a job.
		/// </summary>
		public override Guid ParentTaskInstanceGuid
		{
			get
			{
				if (false==m_bParentTaskInstanceGuidLoaded)
				{
					LoadParentTaskInstanceGuid();
				}
				return m_parentTaskInstanceGuid;
			}
		}

		/// <summary>
		/// When true, this option causes data load to be faster because
		///   output property are not loaded until requested.
		/// Default is false.
		/// </summary>
		[Obsolete("This option is no longer used.  Data is always loaded minimal and then expanded on demand.")]
		public virtual bool LoadMinimalData
		{
			get { return m_bLoadMinimalData; }
			set { m_bLoadMinimalData=value; }
		}

		/// <summary>
		/// Gets the time this task started.
		/// </summary>
		public virtual DateTime CreateTime
		{
			get { return StartTime; }
		}

		/// <summary>
		/// Gets the user name that started this task.
		/// </summary>
		public virtual string ExecutedBy
		{
			get
			{
				// An empty ExecutedBy string marks the value as not loaded. If the database also
				// stores an empty string, the lookup runs again on every read.
				if (string.Empty==m_executedBy)
					LoadExecutionInfo();
				return m_executedBy;
			}
		}

		/// <summary>
		/// Gets the start time of this task.
		/// </summary>
		public virtual DateTime StartTime
		{
			get
			{
				// A value of MinValue means start data has not been loaded yet. A Pending instance
				// never loads it, so DefStartTime is returned instead. DefStartTime is the
				// object's construction time and is never saved.
				if (m_startTime<=DateTime.MinValue)
					LoadStartData();
				return m_startTime>DateTime.MinValue ? m_startTime : DefStartTime;
			}
		}

		/// <summary>
		/// Gets the end time for this task.
		/// </summary>
		public virtual DateTime EndTime
		{
			get
			{
				// MinValue marks the end time as not loaded. Instances that are neither succeeded
				// nor failed never load it, so they keep returning MinValue.
				if (DateTime.MinValue==m_endTime)
					LoadResultData();
				return m_endTime;
			}
		}

		/// <summary>
		/// Returns the name of the task.  The name is the name of the task embedded in the package
		/// unless the task was renamed when it was added to a job (see JobNode.TaskName).
		/// </summary>
		public override string Name
		{
			get
			{
				// A name that Initialize or a load step has already set is returned without a
				// database query. Load failures are only reported at profile level, so the result
				// can still be null or empty.
				if (false==string.IsNullOrEmpty(m_executionInstanceName))
					return m_executionInstanceName;
				try
				{
					LoadExecutionInfo();
				}
				catch (Exception ex)
				{
					if (EventLog.IsProfile)
						EventLog.ReportException(EventLog.SEVERITY_PROFILE,
							"Unable to get the name of task " + TaskVersionGuid, ex);
				}
				return m_executionInstanceName;
			}
		}

		/// <summary> Indicates whether this ClientTask instance represents a NsJobInstance. </summary>
		public override bool? IsJob
		{
			get
			{
				// The job flag is worked out once and cached. If the version lookup throws,
				// FlagIsJob stays null, and the lookup is retried on the next read.
				if (this.FlagIsJob.HasValue)
					return FlagIsJob;
				try
				{
					//handler might not be available if we are inside the autoregistration
					this.FlagIsJob = (ITaskExecutionEngineInstanceHandler)VersionItem.GetVersion(TaskVersionGuid) as IBaseJob != null;
				}
				catch (Exception ex)
				{
					if (EventLog.IsProfile)
						EventLog.ReportException(EventLog.SEVERITY_PROFILE, "Unable to get the handler type for task " + TaskVersionGuid, ex);
				}
				return FlagIsJob;
			}
		}

		/// <summary>
		/// Gets the type of the last event that occurred while this instance was executing.
		/// </summary>
		public virtual string LastEventType
		{
			get
			{
				if (false==m_bLastEventInfoLoaded)
					LoadLastEventInfo();
				return m_lastEventType;
			}
		}

		/// <summary>
		/// Gets the time of the last event that occurred while this instance was executing.
		/// </summary>
		public virtual DateTime LastEventTime
		{
			get
			{
				if (false==m_bLastEventInfoLoaded)
					LoadLastEventInfo();
				return m_lastEventTime;
			}
		}

		public virtual List<InstanceIntermediateEvent> IntermediateEvents
		{
			get
			{
				if (null==m_intermediateEvents)
					m_intermediateEvents = LoadIntermediateEvents();
				return this.m_intermediateEvents;
			}
		}

		public virtual Guid SourceNS
		{
			get
			{
				// These two fields share one loaded test: an empty Guid together with an empty
				// string. A row that really holds both empty values is queried again on every
				// read.
				if ((Guid.Empty==m_sourceNS)&&(string.Empty==m_sourceNSWeb))
					LoadSourceNSInfo();
				return m_sourceNS;
			}
		}
		public virtual string SourceNSWeb
		{
			get
			{
				if ((Guid.Empty==m_sourceNS)&&(string.Empty==m_sourceNSWeb))
					LoadSourceNSInfo();
				return m_sourceNSWeb;
			}
		}


		/// <summary>Gets the progress of the Status text is replaced with progress when the task completes or fails</summary>
		public virtual string Progress
		{
			get
			{
				return GetInstanceStatusText(InstanceStatus);
			}
		}

		/// <summary>
		/// The drilldown URL for the status.  This is supplied to the task handler where it is passed to the
		/// ExecutionProgressCallback where it can be used to generate a link to progress so that the user
		/// can click on it inside the dashboard or wherever and drilldown to the progress.  Task handlers
		/// can leave this empty and it will be set to the standard Task Instance View Url.  If the task provides
		/// it, then it will be used instead for drilldown to the task's progress view.  When redirected after
		/// execution completes, the ?TaskInstanceGuid=XXXXX is appended to the URL.
		/// </summary>
		public virtual string StatusDrilldownUrl
		{
			get
			{
				return String.Format("/Brareza/TaskManagement/TaskInstanceView.aspx?TaskInstanceGuid={0}&TaskVersionGuid={1}", TaskInstanceGuid, TaskVersionGuid);
			}
		}
		#endregion

		#region Exception Properties
		/// <summary>
		/// Get the exception message.  This is a friendly message that is localizable and hides the nasty exception type
		/// underneath.  This is what users will see in the UI and reports.  If the exception type is not known to the
		/// product, a message will be displayed telling the user to look at the event log for more details.
		/// </summary>
		public virtual string ExceptionMessage
		{
			get
			{
				if (null==m_exceptionMessage)
					BuildExceptionMessage();
				return m_exceptionMessage;
			}
		}

		protected virtual void BuildExceptionMessage()
		{
			string exceptionText = RawException;
			string exceptionType = ExceptionType;
			// A message is built only when an Exception or ExceptionType output property exists.
			// Otherwise the message is the empty string, which also stops any rebuild.
			if ((null!=exceptionText)||(null!=exceptionType))
			{
				int indexof = (null!=exceptionType) ? exceptionType.LastIndexOf('.') : -1;
				if (-1!=indexof)
				{
					EventLog.ReportWarning(string.Format("Task Instance {0} has a full exception name \"{1}\".  Please use class names only",
						TaskInstanceGuid, exceptionType));
					// The type is reduced to its simple class name so that it matches the case
					// labels in GetExceptionMessage. For example, "A.B.TaskKilledException"
					// becomes "TaskKilledException".
					exceptionType = exceptionType.Substring(indexof + 1);
				}
				if (null==exceptionText) exceptionText = string.Empty;
				if (null==exceptionType) exceptionType = string.Empty;
				m_exceptionMessage = GetExceptionMessage(exceptionType, exceptionText, this.OutputPropertyValues);
			}
			else
				m_exceptionMessage = string.Empty;
		}

		/// <summary>
		/// Whether BuildExceptionMessage needs the task's output properties.
		/// </summary>
		public virtual bool IsTaskOutputRequiredToBuildExceptionMessage
		{
			get { return false; }
		}

		/// <summary>
		/// Returns whether the exception is a known exception.  Known exceptions are those exceptions that are
		/// specified strictly in the documentation.
		/// </summary>
		public virtual bool IsKnownException
		{
			get
			{
				// Force a call to BuildExceptionMessage() if it hasn't been called already so it has a chance to set its value.
				if (null==m_exceptionMessage)
					BuildExceptionMessage();

				return m_bIsKnownException;
			}
		}

		/// <summary>
		/// Returns the text of exception.
		/// </summary>
		public virtual string RawException
		{
			get
			{
				string exceptionText = null;
				if (OutputPropertyValues.ContainsKey(OutputPropertyConstants.Exception))
					exceptionText = OutputPropertyValues[OutputPropertyConstants.Exception].ToString();
				else if (OutputPropertyValues.ContainsKey(OutputPropertyConstants.ExceptionType))
					exceptionText = string.Empty;
				return exceptionText;
			}
		}

		/// <summary>
		/// Returns the type of the exception that was thrown.
		/// </summary>
		public virtual string ExceptionType
		{
			get
			{
				string exceptionType = null;
				if (OutputPropertyValues.ContainsKey(OutputPropertyConstants.ExceptionType))
					exceptionType = OutputPropertyValues[OutputPropertyConstants.ExceptionType].ToString();
				return exceptionType;
			}
		}

		/// <summary>
		/// ChildInstancesTotal - returns the total of all child instances (Not Started, Running, Successful, Failed,
		///  Stop Requested and Replicated)
		/// ChildInstanceFailed - returns the number of child instances that have failed (ended abnormally)
		/// ChildInstancesSucceded - returns the number of child instnaces that have executed successfully
		/// ChildInstancesRunning - returns the number of child instances that are still running
		/// ChildInstancesNotStarted - returns the number of child instances that have not yet been started
		/// </summary>
		/// <returns>The computed "ChildInstancesTotal" Column</returns>
		public virtual int ChildInstancesTotal
		{
			get
			{
				// The six counts are summed, and each getter loads the counts lazily. The first
				// read therefore triggers a single load shared by all of them.
				return ChildInstancesNotStarted + ChildInstancesFailed + ChildInstancesSucceded + ChildInstancesRunning + ChildInstancesStopRequested + ChildInstancesReplicated;
			}
		}

		/// <summary>
		/// Returns the number of child instances that have ended abnormally.
		/// </summary>
		public virtual int ChildInstancesFailed
		{
			get
			{
				if (false==m_bChildInstanceCountsLoaded)
					LoadChildExecutionCounts();
				return m_childInstancesFailed;
			}
		}

		public virtual int ChildInstancesStopRequested
		{
			get
			{
				if (false==m_bChildInstanceCountsLoaded)
					LoadChildExecutionCounts();
				return m_childInstancesStopRequested;
			}
		}

		/// <summary>
		/// Returns the number of child instances that have finished successfully.
		/// </summary>
		public virtual int ChildInstancesSucceded
		{
			get
			{
				if (false==m_bChildInstanceCountsLoaded)
					LoadChildExecutionCounts();
				return m_childInstancesSucceeded;
			}
		}

		/// <summary>
		/// Returns the number of child instances that are still running.
		/// When a job instance is Stopped, this value will go to zero.
		/// When a job instance has Completed, Failed or was Killed, then this value is always zero.
		/// </summary>
		public virtual int ChildInstancesRunning
		{
			get
			{
				if (false==m_bChildInstanceCountsLoaded)
					LoadChildExecutionCounts();
				return m_childInstancesRunning;
			}
		}

		/// <summary>
		/// Returns the number of child instances that have "Not Started" state
		/// When a job instance is Stopped, this value will go to zero.
		/// When a job instance has Completed, Failed or was Killed, then this value is always zero.
		/// </summary>
		public virtual int ChildInstancesNotStarted
		{
			get
			{
				if (false==m_bChildInstanceCountsLoaded)
					LoadChildExecutionCounts();
				return m_childInstancesNotStarted;
			}
		}

		#endregion

		/// <summary>
		/// Returns how many child instances have been updated on host and ready to report back.
		/// </summary>
		public virtual int ChildInstancesReplicated
		{
			get
			{
				if (false == m_bChildInstanceCountsLoaded)
					LoadChildExecutionCounts();
				return m_childInstancesReplicated;
			}
		}


		/// <summary>
		/// When true, this task instance is in/from inventory and should be treated as read-only.
		/// This instance does not come from inventory, but want to maintain the same interface.
		/// </summary>
		[Obsolete("This property is no longer relevant and always returns false.")]
		public virtual bool IsInventory { get { return m_bIsInventory; } }

		public virtual BrarezaResourceGuid TaskServerGuid
		{
			get
			{
				// The task server is loaded only when the start time is unloaded and no server is
				// set yet. Initialize pre-sets the server to this NS, so a newly initialized
				// instance never queries.
				if (m_startTime==DateTime.MinValue && m_taskServerGuid.IsEmpty())
					LoadStartData();
				return m_taskServerGuid;
			}
		}

		public virtual string TaskServerName
		{
			get
			{
				BrarezaResourceGuid brarezaResourceGuid = TaskServerGuid;
				if (false==brarezaResourceGuid.IsEmpty())
					return Item.GetName(brarezaResourceGuid.Guid);
				else
					return string.Empty;
			}
		}

		/// <summary>Refreshes the governing instance data from the database</summary>
		public virtual void Refresh()
		{
			Load(TaskInstanceGuid);
		}

		/// <summary>Provides initial instance state when creating a new task</summary>
		public virtual void Initialize(TaskInstanceGuid taskInstanceGuid, string instanceType, string name, TaskVersionGuid taskVersionGuid, string executedBy, Guid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid, ParameterValueCollection inputParameters)
		{
			m_taskInstanceGuid = taskInstanceGuid;
			m_executionInstanceName = name;
			m_taskVersionGuid = taskVersionGuid;
			m_executedBy = executedBy;
			m_parentTaskInstanceGuid = parentTaskInstanceGuid;
			m_jobNodeGuid = jobNodeGuid;
			m_inputParameterValues = inputParameters;
			m_instanceStatus = TaskInstanceStatus.Pending;
			m_createTime = DateTime.Now;
			m_instanceType = instanceType;

			// The task server defaults to this NS until start data from the database replaces it.
			m_taskServerGuid = new BrarezaResourceGuid(Core.NSResourceGuid);

			// We already know the values for these so set loaded flags to true.
			m_bParentTaskInstanceGuidLoaded = true;
			m_bJobNodeGuidLoaded = true;
		}

		/// <summary>
		/// Allows the creation of this task execution instance.
		/// Typically, the application using this TaskExecutionInstance
		/// object would set the TaskVersionGuid, InputParametersValues
		/// and the Name before calling Create.
		/// </summary>
		public virtual void Create()
		{
			using (CodeProfiler.StartProfiling(LogCategory, "Create"))
			{
				OnCreate();
			}
		}

		/// <summary>
		/// Loads the TaskInstance with the ID given in the constructor from the database into this TaskInstance object.
		/// </summary>
		public override void Load(TaskInstanceGuid taskInstanceGuid)
		{
			using (CodeProfiler.StartProfiling(LogCategory, "Load"))
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				OnLoad(context, taskInstanceGuid);
				return;
			}
		}

		/// <summary>
		/// Loads the TaskInstance with given parent GUID and job node GUID
		/// </summary>
		public override void Load(TaskInstanceGuid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid)
		{
			using (CodeProfiler.StartProfiling(LogCategory, "Load"))
			using (DatabaseContext context = DatabaseContext.GetContext())
			{
				OnLoad(context, parentTaskInstanceGuid, jobNodeGuid);
				return;
			}
		}

		/// <summary>
		/// This method deletes the instance in the database.
		/// </summary>
		public virtual int Delete()
		{
			return Convert.ToInt32(
				BrarezaSqlHelper.RepeatForDeadlocks(
					0, 1000,
					null, delegate(DatabaseContext ctx, object state)
					{
						return Delete(ctx);
					}
					, "Deleting task execution instance",
					LogCategory
				)
			);
		}

		/// <summary>
		/// This method deletes the instance in the database.
		/// It is the same as the Delete except that it takes a database context.
		/// The caller is responsible for making sure that there is a transaction
		/// and that if it fails, that it is properly rolled back.
		/// </summary>
		public virtual int Delete(DatabaseContext ctx)
		{
			int ret = 0;

			// The ChildInstances getter is evaluated here, and the computed count is not used.
			if (null != ChildInstances)
			{
				int count = ChildInstances.Count;
			}


			// The permission check runs before anything is deleted. A user without delete rights
			// leaves both the instance and its children untouched.
			IBaseTask task = (IBaseTask)VersionItem.GetVersion(TaskVersionGuid);
			if (false == task.UserCanDelete)
				throw new BrireRenSecurityException("The user doesn't have permission to delete this instance.");

			// The instance is not part of the item database, we can just delete the records
			using (SqlCommand cmd = (SqlCommand)ctx.CreateCommand())
				ret += DbHelper.ExecuteStoredProcNonQuery(cmd,
				  "tmDeleteTaskInstance",
				  "@TaskInstanceGuid", SqlDbType.UniqueIdentifier, TaskInstanceGuid.Guid);

			// Child rows and any pending delete request are handled after the instance's own row
			// is removed, all within the caller's context.
			ret += OnTaskInstanceDeleted(ctx);

			return ret;
		}

		protected virtual int OnTaskInstanceDeleted(DatabaseContext ctx)
		{
			int ret = 0;

			// Each child is deleted inside its own try block, so one failing child does not stop
			// the others. A failure while loading the child list is reported, and the request step
			// below still runs.
			try { Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> all = ChildInstances;  foreach (ITaskExecutionInstance item in all.Values)  {  try {  item.Delete(ctx);  }
				catch (Exception ex) {EventLog.ReportException(
						string.Format("Error deleting child instance {0} of instance {1}", item.TaskInstanceGuid, TaskInstanceGuid),  ex);  }  }  }
			catch (Exception ex) {EventLog.ReportException(
					string.Format("Error deleting child instances of instance {0}", TaskInstanceGuid),  ex);  }

			// A run that may still be executing gets a delete request so that it can be told to
			// stop. The first check reads the field directly, and the second goes through the
			// property.
			if (TaskInstanceStatus.Running==m_instanceStatus ||
				TaskInstanceStatus.StopRequested==InstanceStatus)
			{
				InsertDeleteRequest(ctx);
			}
			return ret;
		}

		/// <summary>
		/// Deletes a task of any type by guid
		///
		///  NOTE: This method simply deletes the task instance.  It does not stop the task, 
		///  so if you use this method to delete running tasks, you may end up with
		///  tasks that continue to run.  This is a known bug.
		///
		/// </summary>
		public static int DeleteTaskInstance(TaskInstanceGuid taskInstanceGuid)
		{
			return Convert.ToInt32(
				BrarezaSqlHelper.RepeatForDeadlocks(
					0, 1000,
					null, delegate(DatabaseContext ctx, object state)
					{
						return DeleteTaskInstance(taskInstanceGuid, ctx);
					}
					, "Deleting task execution instance",
					LogCategory
				)
			);
		}

		public static int DeleteTaskInstance(TaskInstanceGuid taskInstanceGuid, DatabaseContext ctx)
		{
			ITaskExecutionInstance taskInstance = GetTaskInstance(taskInstanceGuid);
			return taskInstance.Delete(ctx);
		}


		/// <summary>Initiate process to delete the defined schedule record from the database</summary>
		public static void DeleteTaskSchedule(NSItemGuid scheduleGuid)
		{
			Item.DeleteItem(scheduleGuid.Guid);
		}


		/// <summary>
		/// Stops a running instance.
		/// This request will automatically cascade to any descendants of this instance (for example, stopping a job stops it's running children as well).
		/// If this instance is not yet running, it is immediately marked as "stopped" and will not run in the future.
		/// </summary>
		public virtual void Stop()
		{
			int notStopped = 0;
			Stop(ref notStopped);
		}

		/// <summary>
		/// Stops a running instance.
		/// This request will automatically cascade to any descendants of this instance (for example, stopping a job stops it's running children as well).
		/// If this instance is not yet running, it is immediately marked as "stopped" and will not run in the future.
		/// </summary>
		/// <returns>The number of instances that were stopped in response to this method.</returns>
		public virtual int Stop(ref int nNotStopped)
		{
			object[] stoppedNotStopped = new object[2];

			// The delegate can run more than once when a deadlock retry happens. Each attempt
			// restarts from the original nNotStopped passed in as state, so partial counts from a
			// failed attempt are discarded.
			BrarezaSqlHelper.RepeatForDeadlocks(
				0, 1000,
				nNotStopped, delegate(DatabaseContext ctx, object state)
				{
					// The results are returned through the array because the delegate cannot
					// assign to the ref parameter.
					int tmp = (int)state;
					stoppedNotStopped[0] = Stop(ctx, ref tmp);
					stoppedNotStopped[1] = tmp;
					return null;
				}
				, "Stopping task execution instance",
				LogCategory
			);

			nNotStopped = (int)stoppedNotStopped[1];
			return (int)stoppedNotStopped[0];
		}

		/// <summary>
		/// Stops a running instance.
		/// This request will automatically cascade to any descendants of this instance (for example, stopping a job stops it's running children as well).
		/// If this instance is not yet running, it is immediately marked as "stopped" and will not run in the future.
		/// </summary>
		/// <returns>The number of instances that were stopped in response to this method.</returns>
		public virtual int Stop(DatabaseContext ctx, ref int totalNotStopped)
		{
			int num = 0;
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "Stop"))
			{
				if (profiler != null)
				{
					CodeProfiler.AttachNotEmpty(profiler, "instance", this.NameInstanceVersionGuid());
					CodeProfiler.Attach(profiler, "status", InstanceStatus);
				}

				// Children are stopped before this instance, so a job's descendants get their
				// requests even when the job itself is already finished.
				num += StopChildren(ctx, ref totalNotStopped);

				switch (InstanceStatus)
				{
					// A run that has not started cannot receive a stop request, so it is completed
					// at once as failed with return code -1. The exception type recorded maps to
					// the "stopped before start" message.
					case TaskInstanceStatus.Pending:
						// Since this task hasn't been started yet, and we were told to stop, then we
						//  must write some output properties so that the server knows something
						//  about why this task stopped. When we complete via the ExecutionResult
						//  class, it will write values for these properties.
						ParameterValueCollection outputPropertyValues = new ParameterValueCollection();
						outputPropertyValues.Add(OutputPropertyConstants.ExceptionType, "TaskStoppedBeforeStartException");
						ExecutionResult result = ExecutionResult.Completed(-1, false, outputPropertyValues);

						CompleteTask(result, ctx);
						num++;
						break;
					// A running instance receives a request row that its executor acts on later.
					// Status here does not change to stopped.
					case TaskInstanceStatus.Running:
						InsertStopRequest(ctx);
						num++;
						break;
					default:
						// Instances that have already ended or are otherwise not stoppable are
						// only counted, never changed.
						totalNotStopped += 1;
						break;
				}
				
				if (profiler != null)
				{
					CodeProfiler.Attach(profiler, "stopped", num);
					CodeProfiler.Attach(profiler, "notStopped", totalNotStopped);
				}
			}
			return num;
		}

		protected abstract bool HasChildInstances { get; }
		protected abstract void InsertDeleteRequest(DatabaseContext ctx);
		protected abstract void InsertStopRequest(DatabaseContext ctx);
		protected abstract void InsertKillRequest(DatabaseContext ctx);

		/// <summary>Stops the currently running child instances of this task if they exist</summary>
		public virtual void StopChildren()
		{
			int notStopped = 0;
			StopChildren(ref notStopped);
		}

		/// <summary>Stops the currently running child instances of this task if they exist</summary>
		public virtual int StopChildren(ref int totalNotStopped)
		{
			var valuesWrapper = new StopChildrenRequest();
			BrarezaSqlHelper.RepeatForDeadlocks(
				0, 1000,
				valuesWrapper,
				TryStopChildren,
				"Stopping task execution child instances",
				LogCategory
			);

			// The not-stopped count is added to the caller's running total instead of replacing
			// it.
			totalNotStopped += valuesWrapper.NotStopped;
			return valuesWrapper.Stopped;
		}

		private object TryStopChildren(DatabaseContext ctx, object state)
		{
			StopChildrenRequest param = state as StopChildrenRequest;
			{
				// This count is reset for each deadlock retry so that an attempt that failed does
				// not inflate the total.
				param.NotStopped = 0;
				param.Stopped = StopChildren(ctx, ref param.NotStopped);
			}
			return null;
		}

		private class StopChildrenRequest
		{
			public int Stopped;
			public int NotStopped;
		}

		/// <summary>
		/// Stops the currently running child instances of this task if they exist
		/// </summary>
		public virtual int StopChildren(DatabaseContext ctx, ref int totalNotStopped)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "StopChildren"))
			{
				Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> childInstances = ChildInstances;
				int num = 0;
				if (profiler != null)
				{
					CodeProfiler.AttachNotEmpty(profiler, "instance", this.NameInstanceVersionGuid());
					CodeProfiler.AttachCount(profiler, "children", childInstances);
				}

				if ((childInstances != null) && (childInstances.Count > 0))
				{
					if (EventLog.IsVerbose)
						EventLog.ReportVerbose("Stopping " + childInstances.Count + " children for task instance: " + this.NameInstanceVersionGuid());
					foreach (ITaskExecutionInstance taskInstance in childInstances.Values)
					{
						// A failure stopping one child is logged and the loop moves on to the
						// next. ThreadAbortException is rethrown so that an aborting thread is not
						// swallowed.
						try { num += taskInstance.Stop(ctx, ref totalNotStopped); }
						catch (ThreadAbortException)
						{
							throw;
						}
						catch (Exception ex)
						{
							//And continue
							EventLog.ReportException("Failed to stop children: " + taskInstance.NameInstanceVersionGuid(), ex);
						}
					}

					if (profiler != null)
						CodeProfiler.Attach(profiler, "stopped", num);

					return num;
				}
				return 0;
			}
		}

		/// <summary>
		/// Kills a running instance
		/// </summary>
		public virtual void Kill()
		{
			int number = 0;
			Kill(ref number);
		}

		/// <summary>
		/// Kills a running instance
		/// </summary>
		/// <param name="nNotKilled">Returns the number of task instances that were still running and is not killed.</param>
		/// <returns>Returns the number of instances that were killed.</returns>
		public virtual int Kill(ref int nNotKilled)
		{
			ParameterValueCollection outputPropertyValues = new ParameterValueCollection();
			outputPropertyValues.Add(OutputPropertyConstants.ExceptionType, this.GetExceptionName(BaseTaskExecutionInstanceExtensions.KnownExceptionType.Killed));

			ExecutionResult res = ExecutionResult.Completed(-1, false, outputPropertyValues);
			return Kill(res, ref nNotKilled);
		}

		/// <summary>
		/// Kills a running instance
		/// </summary>
		public virtual void Kill(ExecutionResult result)
		{
			int totalNotKilled = 0;
			Kill(result, ref totalNotKilled);
		}

		/// <summary>
		/// Kills a running instance
		/// </summary>
		/// <param name="nNotKilled">Returns the number of task instances that were still running and is not killed.</param>
		/// <returns>Returns the number of instances that were killed.</returns>
		public virtual int Kill(ExecutionResult res, ref int nNotKilled)
		{
			object[] killedNotKilled = new object[2];

			// Kill retries 5 times with a 1500 delay, unlike Stop and Delete, which pass 0 and
			// 1000 to the same helper.
			BrarezaSqlHelper.RepeatForDeadlocks(
				5, 1500,
				nNotKilled, delegate(DatabaseContext ctx, object state)
				{
					int tmp = (int)state;
					killedNotKilled[0] = Kill(ctx, res, ref tmp);
					killedNotKilled[1] = tmp;
					return null;
				}
				, "Killing task execution child instances",
				LogCategory
			);

			nNotKilled = (int)killedNotKilled[1];
			return (int)killedNotKilled[0];
		}

		public virtual int Kill(DatabaseContext context, ExecutionResult result, ref int nNotKilled)
		{
			int numKilled = 0;
			// We must kill all running children first
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "Kill"))
			{
				if (profiler != null)
					CodeProfiler.AttachNotEmpty(profiler, "instance", this.NameInstanceVersionGuid());
				// This Attach call is not guarded by the null check on profiler, unlike the call
				// above it.
				CodeProfiler.Attach(profiler, "status", InstanceStatus);

				// Running children must be killed before their parent is completed or flagged.
				numKilled += KillChildInstances(context, result, ref nNotKilled);

				switch (InstanceStatus)
				{
					// A pending run is completed immediately using the caller's result. The
					// default Kill overload supplies return code -1, failure, and a UserTaskKilled
					// exception type.
					case TaskInstanceStatus.Pending:
						CompleteTask(result, context);
						numKilled++;
						break;
					case TaskInstanceStatus.Running:
						InsertKillRequest(context);
						numKilled++;
						break;
					default:
						// Only count currently running instances
						nNotKilled += 1;
						break;
				}

				if (profiler != null)
				{
					CodeProfiler.Attach(profiler, "killRequested", numKilled);
					CodeProfiler.Attach(profiler, "notKilled", nNotKilled);
				}
			}
			return numKilled;
		}

		/// <summary>
		/// Kills a running instance of a child task
		/// </summary>
		public virtual void KillChildInstances()
		{
			int nNotKilled = 0;
			KillChildInstances(ref nNotKilled);
		}

		/// <summary>
		/// Kills a running instance of a child task
		/// </summary>
		/// <param name="nNotKilled">Returns the number of task instances that were still running and is not killed.</param>
		/// <returns>Returns the number of instances that were killed.</returns>
		public virtual int KillChildInstances(ref int nNotKilled)
		{
			ParameterValueCollection outputPropertyValues = new ParameterValueCollection();
			outputPropertyValues.Add(OutputPropertyConstants.ExceptionType, this.GetExceptionName(BaseTaskExecutionInstanceExtensions.KnownExceptionType.Killed));

			ExecutionResult res = ExecutionResult.Completed(-1, false, outputPropertyValues);
			return KillChildInstances(res, ref nNotKilled);
		}

		/// <summary>
		/// Kills a running instance of a child task
		/// </summary>
		public virtual void KillChildInstances(ExecutionResult result)
		{
			int totalNotKilled = 0;
			KillChildInstances(result, ref totalNotKilled);
		}

		/// <summary>
		/// Kills a running instance of a child task
		/// </summary>
		/// <param name="nNotKilled">Returns the number of task instances that were still running and is not killed.</param>
		/// <returns>Returns the number of instances that were killed.</returns>
		public virtual int KillChildInstances(ExecutionResult res, ref int nNotKilled)
		{
			object[] killedNotKilled = new object[2];

			BrarezaSqlHelper.RepeatForDeadlocks(
				5, 1500,
				nNotKilled, delegate(DatabaseContext ctx, object state)
				{
					int tmp = (int)state;
					killedNotKilled[0] = KillChildInstances(ctx, res, ref tmp);
					killedNotKilled[1] = tmp;
					return null;
				}
				, "Killing task execution child instances",
				LogCategory
			);

			nNotKilled = (int)killedNotKilled[1];
			return (int)killedNotKilled[0];
		}

		public virtual int KillChildInstances(DatabaseContext context, ExecutionResult result, ref int nNotKilled)
		{
			int retVal;
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "KillChildInstances"))
			{
				retVal = OnKillChildInstances(context, result, ref nNotKilled);
			}
			return retVal;
		}

		[Obsolete("Obsoleted in 8.0. Will be made internal in a future release or removed at all. Please use the method 'KillChildInstances' with 3 parameters.")]
		protected virtual object TryKillChildInstances(DatabaseContext context, object state)
		{
			return OnKillChildInstances(context, (ExecutionResult)state);
		}

		[Obsolete("Obsoleted in 8.0. Will be made internal in a future release or removed at all. Please use the method 'OnKillChildInstances' with 3 parameters.")]
		protected virtual int OnKillChildInstances(DatabaseContext context, ExecutionResult result)
		{
			int nNotKilled = 0;
			return OnKillChildInstances(context, result, ref nNotKilled);
		}

		protected virtual int OnKillChildInstances(DatabaseContext context, ExecutionResult result, ref int nNotKilled)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "OnKillChildInstances"))
			{
				Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> wrapperChildInstances = ChildInstances;
				int numKilled = 0;

				if (profiler != null)
				{
					CodeProfiler.AttachNotEmpty(profiler, "instance", this.NameInstanceVersionGuid());
					CodeProfiler.AttachCount(profiler, "children", wrapperChildInstances);
				}

				if ((wrapperChildInstances != null) && (wrapperChildInstances.Count > 0))
				{
					if (EventLog.IsVerbose)
						EventLog.ReportVerbose("Killing " + wrapperChildInstances.Count + " children for task instance: " + this.NameInstanceVersionGuid());

					foreach (ITaskExecutionInstance taskInstance in wrapperChildInstances.Values)
					{
						// Children that implement the V2 interface are killed in the same context
						// and counted. Older children use their own Kill(result), which runs its
						// own retry loop and is not counted.
						ITaskExecutionInstanceV2 childV2 = taskInstance as ITaskExecutionInstanceV2;
						if (childV2 != null)
							numKilled += childV2.Kill(context, result, ref nNotKilled);
						else
							taskInstance.Kill(result);
					}
				}
				return numKilled;
			}
		}

		/// <summary>
		/// Stores the output properties to the database and marks the task as complete.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="result"></param>
		protected virtual void CompleteTask(ExecutionResult result, DatabaseContext ctx)
		{
			// An empty collection is used when OutputProperties is null, because
			// SaveOutputPropertyValues throws on null.
			if (result.OutputProperties == null)
				result.OutputProperties = new ParameterValueCollection();

			// Output properties are written before the status changes, so a reader that sees the
			// run as ended also finds its results.
			SaveOutputPropertyValues(ctx, result.OutputProperties);
			OnComplete(ctx, result.ReturnValue, result.Success);
		}

		protected virtual void OnComplete(DatabaseContext ctx, int returnCode, bool success)
		{
			// Status is set before the database call because CompleteTaskInstance reads
			// InstanceStatus and EndTime.
			m_instanceStatus = success ? TaskInstanceStatus.Completed : TaskInstanceStatus.Failed;

			// Default End Time to Start Time
			m_endTime = DateTime.Now;
			// A run completed without ever starting gets its start time set equal to its end time,
			// so its duration is zero and never negative.
			if (DateTime.MinValue == m_startTime)
				m_startTime = m_endTime;

			// Default Task Server Guid to the NS Resource GUID
			//  This is useful when starting a task in the UI.
			//  Or in the client agent when the agent crashed / was killed and
			//  did not have a chance to record it's Guid in the database.
			if (m_taskServerGuid.IsEmpty())
				m_taskServerGuid = new BrarezaResourceGuid(Core.NSResourceGuid);

			DataAccessLayer<TaskInstance>.Instance.CompleteTaskInstance(TaskInstanceGuid.Guid, (int)InstanceStatus, EndTime, returnCode, m_taskServerGuid.Guid);
		}
		/// <summary>
		/// This method marks the end of this task's execution. It takes a return code and local output properties storted in ExecutionResult, writes
		/// them to the database and then marks the status of this task instance as "Completed" or "Failed" based on the given "success" flag.
		/// The return code is any arbitrary integer value the task chooses to return (however, AlertOnFailure email notifications will include
		/// the return code for any failed tasks). The local output properties (set through SetLocalOutputProperties) are uploaded to the database.
		///
		/// Once a task has completed successfully, local output properties cannot be set through the TaskInstance object. TaskInstance objects
		/// do allow access to all output properties (included inherited and current task) (see GetOutputPropertyValue and OutputPropertyValues).
		/// </summary>
		public virtual void CompleteTask(ExecutionResult result)
		{
			using (CodeProfiler.StartProfiling(LogCategory, "CompleteTask"))
			{
				try
				{
					if (LogHelper.TaskExecution > 1 && EventLog.IsProfile)
						EventLog.ReportProfile("(" + "Complete" + ") " + this.NameHandlerTypeAbstract() + " instane " + this.NameInstanceGuid() + ", status=" + result.Status + ", result=" + result.ReturnValue);
					BrarezaSqlHelper.RepeatForDeadlocks(
						CompleteTaskTry,
						result, "Completing task execution instance", LogCategory);
				}
				finally { OnTaskCompleteCommitted(result); }
			}
		}

		private object CompleteTaskTry(DatabaseContext ctx, object state)
		{
			ExecutionResult result = state as ExecutionResult;
			CompleteTask(result, ctx);
			return null;
		}

		protected virtual void OnTaskCompleteCommitted(ExecutionResult result) { }

		protected virtual void OnCreate()
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "OnCreate"))
			{
				BrarezaSqlHelper.RepeatForDeadlocks(
					0, 5000,
					null,
					delegate(DatabaseContext ctx, object state)
					{
						OnCreate(ctx);
						return null;
					},
					"Creating new task execution instance",
					LogCategory
				);
			}
		}

		#region Protected methods

		protected override int GetReturnCode()
		{
			// Get End time which also gets return code
			if (DateTime.MinValue==m_endTime)
				LoadResultData();
			return m_result;
		}

		protected override void OnLoad(DataRow dr)
		{
			base.OnLoad(dr);
			if (dr.Table.Columns.Contains("ExecutedBy"))
				OnLoadExecutionInfo(dr);
			if (dr.Table.Columns.Contains("StartTime"))
				OnLoadStartData(dr);
			// A null EndTime means the run has not finished. Skipping it keeps the MinValue "not
			// loaded" marker in place.
			if (dr.Table.Columns.Contains("EndTime")&&false==dr.IsNull("EndTime"))
				OnLoadResultData(dr);
			if (dr.Table.Columns.Contains("LastEventType"))
				OnLoadLastEventInfo(dr);
			// The presence of each column decides which part of the state is filled from this row.
			// Parts not filled are loaded later through the lazy getters.
			if (dr.Table.Columns.Contains("NotStarted"))
				OnLoadChildExecutionCounts(dr);
			if (dr.Table.Columns.Contains("SourceNS"))
				OnLoadSourceNSInfo(dr);
		}
		
		protected override Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> LoadChildInstances()
		{
			return this.LoadChildInstances(false);
		}

		/// <summary>
		/// Loads the child instance
		/// </summary>
		/// <param name="ignoreOrphaned">Set this to true to ignore task instances, the version guid of which is not found in the database.</param>
		public virtual Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> LoadChildInstances(bool ignoreOrphaned)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "LoadChildInstances"))
			{
				if (profiler != null)
					CodeProfiler.Attach(profiler, "ignoreOrphaned", ignoreOrphaned);

				// Instances that cannot have children skip the query and return an empty
				// dictionary, never null.
				return HasChildInstances
					? GetTaskInstances(m_taskInstanceGuid, ignoreOrphaned)
					: new Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance>();
			}
		}

		protected virtual void OnLoad(DatabaseContext ctx, TaskInstanceGuid taskInstanceGuid)
		{
			m_taskInstanceGuid = taskInstanceGuid;

			TaskTargetDeviceCache.EnsureDatabaseCacheIsUpToDate();

			DataTable dt = DataAccessLayer<TaskInstance>.Instance.SelectTaskInstanceBase(taskInstanceGuid.Guid);

			LoadFromDataTable(
				taskInstanceGuid,
				dt,
				"More than one record for instance " + taskInstanceGuid + " in the database",
				"No record found for instance " + taskInstanceGuid + ". This error is expected in case if you deleted a running task."
			);
		}

		protected virtual void OnLoad(DatabaseContext ctx, TaskInstanceGuid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid)
		{
			TaskTargetDeviceCache.EnsureDatabaseCacheIsUpToDate();

			DataTable dt = DataAccessLayer<TaskInstance>.Instance.SelectTaskInstanceBaseByParentAndJobNode(parentTaskInstanceGuid.Guid, jobNodeGuid.Guid);
			LoadFromDataTable(
				parentTaskInstanceGuid,
				dt,
				"More than one instance with parent " + parentTaskInstanceGuid + " and job node " + jobNodeGuid + " found",
				"No record with parent " + parentTaskInstanceGuid + " and job node " + jobNodeGuid + " found. This error is expected in case if you deleted a running task."
			);
		}

		protected override void LoadOutputPropertyValues()
		{
			// Output properties exist only for finished runs. Any other state gets an empty
			// collection without a query.
			if (this.IsSucceededOrFailed())
			{
				SerializedParameterCollection serializedOutputPropColl = new SerializedParameterCollection();
				DatabaseAbilities.ExecuteContainer<SerializedParameterCollection>(
					"exec tmSelectTaskOutputProperties @TaskInstanceGuid"
					, serializedOutputPropColl
					, delegate(SqlDataReader reader, SerializedParameterCollection collection)
					{
						collection.Add(reader.GetString(0), new ParamInfo(reader.GetString(1), reader.GetString(2)));
					}
					, "@TaskInstanceGuid", m_taskInstanceGuid.Guid
				);
				try
				{
					m_outputPropertyValues = serializedOutputPropColl.ToParameterValueCollection();
				}
				catch (Exception ex)
				{
					// Failures while deserializing output properties are wrapped with the instance
					// guid so the log identifies which run failed.
					throw new InvalidTaskInstanceOutputDataException(m_taskInstanceGuid, ex);
				}
			}
			else
				m_outputPropertyValues = new ParameterValueCollection();
		}
		protected override void LoadInputParameterValues()
		{
			m_inputParameterValues = TaskExecutionInstance.GetInputParametersForTaskInstance(TaskInstanceGuid).ToParameterValueCollection();
		}
		protected virtual void OnCreate(DatabaseContext ctx)
		{
			using (CodeProfiler.StartProfiling(LogCategory, "OnCreate"))
			{
				// Default Resource to this server's GUID
				if (ResourceGuid.IsEmpty())
					m_resourceGuid = new BrarezaResourceGuid(Core.NSResourceGuid);

				// 1) Insert into TaskInstance Table
				DataAccessLayer<TaskInstance>.Instance.InsertServerTaskInstance(
					this.TaskInstanceGuid.Guid
					, ParentTaskInstanceGuid
					, m_resourceGuid.Guid
					, this.TaskVersionGuid.Guid
					, this.Name
					, this.ExecutedBy
					, JobNodeGuid.Guid
				);

				// 2) Insert Input parameters
				SaveInputParameters(ctx, this.InputParameterValues);
			}
		}

		protected virtual void SaveInputParameters(
			DatabaseContext ctx,
			ParameterValueCollection inputParams
		)
		{
			if (null == inputParams || inputParams.Count <= 0)
				return;

			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "SaveInputParameters"))
			{
				SerializedParameterCollection inputPropColl = inputParams.ToSerializedParameterCollection(true);
				InsertInputPropertyCollection(TaskInstanceGuid.Guid, inputPropColl);
			}
		}

		#region private members here because they call private methods

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void InsertInputPropertyCollection(Guid tiGuid, ICollection<KeyValuePair<string, ParamInfo>> entries)
		{
			if (null == entries || entries.Count <= 0)
				return;

			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "InsertInputPropertyCollection"))
			{
				int count = entries.Count;
				string tiGuidS = tiGuid.ToString();// reusing outside loop for performance

				if (profiler != null)
					CodeProfiler.Attach(profiler, "count", count);

				bool found = true;
				StringBuilder tiGuids = StringBuilderOps.Get();
				StringBuilder displayNames = StringBuilderOps.Get();
				StringBuilder propertyTypes = StringBuilderOps.Get();
				StringBuilder propertyValues = StringBuilderOps.Get();

				foreach (KeyValuePair<string, ParamInfo> item in entries)
				{
					// A delimiter is written before every entry except the first.
					if (found) { found = false; }
					else
					{
						tiGuids.Append(DelimiterComma);
						displayNames.Append(DelimiterHex1);
						propertyTypes.Append(DelimiterHex1);
						propertyValues.Append(DelimiterHex1);
					}
					tiGuids.Append(tiGuidS);
					displayNames.Append(item.Key);
					propertyTypes.Append(item.Value.ParamType);
					propertyValues.Append(item.Value.ParamValue);
				}

				// Exit returns the built string and releases the pooled builder. Each builder must
				// be exited exactly once.
				DataAccessLayer<TaskInstance>.Instance.InsertInputPropertyList(
					StringBuilderOps.Exit(ref tiGuids),
					StringBuilderOps.Exit(ref displayNames),
					StringBuilderOps.Exit(ref propertyTypes),
					StringBuilderOps.Exit(ref propertyValues)
				);
			}
		}

		#endregion

		/// <summary> Gets called before output properties are saved to the database.
		///  Removes the "ReturnValue" and "Success" values from the output properties. </summary>
		protected virtual void ProcessOutputProperties(ParameterValueCollection outputProperties)
		{
			// ReturnValue and Success are saved in the instance row by OnComplete, so they are
			// removed here to keep them out of the output property table.
			if (outputProperties.ContainsKey(OutputPropertyConstants.ReturnValue))
				outputProperties.Remove(OutputPropertyConstants.ReturnValue);
			if (outputProperties.ContainsKey(OutputPropertyConstants.Success))
				outputProperties.Remove(OutputPropertyConstants.Success);
		}

		/// <summary>
		/// Stores the given output properties to the database, overwriting any currently stored output properties with the same type/name.
		///
		/// Note: this method should never be called from the client side.  For CTs, the SAH should call it after getting the properties from
		///       the SA.  For STs, OnExecute, where the property values are returned, is the only place to set output property values.
		/// </summary>
		protected virtual void SaveOutputPropertyValues(DatabaseContext ctx, ParameterValueCollection outputProps)
		{
			// A null collection throws here, before anything is written.
			if (null == outputProps)
				throw new Exception("outputProps cannot be null");

			// lets store a local copy in case GetOutputPropertyValue and SetLocalOutputPropertyValue are called again
			m_outputPropertyValues = outputProps;

			ProcessOutputProperties(m_outputPropertyValues);

			SerializedParameterCollection outputPropColl = m_outputPropertyValues.ToSerializedParameterCollection();
			// Each property is written with its own call inside the caller's context, so a
			// deadlock retry resends the whole set.
			foreach (string outputPropertyId in outputPropColl.Keys)
				DataAccessLayer<TaskInstance>.Instance.InsertOutputPropertyValue(TaskInstanceGuid.Guid, outputPropertyId, outputPropColl[outputPropertyId].ParamType, outputPropColl[outputPropertyId].ParamValue);
		}

		protected virtual string GetExceptionMessage(string exceptionType, string exceptionText, ParameterValueCollection outputProperties)
		{
			switch (exceptionType)
			{
				// Exception types not listed here set IsKnownException to false and produce a
				// generic message that points to the exception text.
				case "TaskKilledException": return _rm.GetString("taskKilledException");
				case "JobKilledException": return _rm.GetString("jobKilledException");
				case "TaskKilledByTimeoutException": return _rm.GetString("taskKilledByTimeoutException");
				case "JobKilledByTimeoutException": return _rm.GetString("jobKilledByTimeoutException");
				case "TaskStoppedException": return _rm.GetString("taskstoppedexception");
				case "JobStoppedException": return _rm.GetString("jobstoppedexception");
				case "TaskStoppedBeforeStartException": return _rm.GetString("taskStoppedBeforeStart");
				case "JobStoppedBeforeStartException": return _rm.GetString("jobStoppedBeforeStart");
				default:
					m_bIsKnownException = false;
					return _rm.GetString("unknownexception");
			}
		}

		protected virtual List<InstanceIntermediateEvent> LoadIntermediateEvents()
		{
			List<InstanceIntermediateEvent> list = new List<InstanceIntermediateEvent>();
			DatabaseAbilities.ExecuteContainer<List<InstanceIntermediateEvent>>(
				"exec tmSelectInstanceIntermediateEvents @TaskInstanceGuid",
				list,
				delegate(SqlDataReader reader, List<InstanceIntermediateEvent> list2)
				{
					// The event text is left empty here and filled in below, after the reader has
					// finished.
					list2.Add(new InstanceIntermediateEvent(reader.GetDateTime(0), reader.GetString(1), string.Empty));
				},
				"@TaskInstanceGuid", TaskInstanceGuid.Guid
			);

			foreach (InstanceIntermediateEvent item in list)
				item.EventText = GetLocalizedTextForEvent(item.EventType);
			return list;
		}

		protected virtual string GetLocalizedTextForEvent(string eventType)
		{
			// This base version has no specific text for any event type and only inserts the type
			// into a generic template.
			return string.Format(_rm.GetString("unknownEventType"), eventType);
		}

		#endregion
		#region Private Methods to Load Saved Instance State

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static bool InstanceExists(TaskInstanceGuid taskInstanceGuid)
		{
			//NOTE: sp has SET NOCOUNT ON;
			return DataAccessLayer<TaskInstance>.Instance.TaskInstanceExists(taskInstanceGuid.Guid) > 0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static bool InstanceExists(Guid taskInstanceGuid)
		{
			//NOTE: sp has SET NOCOUNT ON;
			return DataAccessLayer<TaskInstance>.Instance.TaskInstanceExists(taskInstanceGuid) > 0;
		}

		public virtual string StatusIcon
		{
			get
			{
				switch (InstanceStatus)
				{
					case TaskInstanceStatus.Completed: return "/Brareza/TaskManagement/images/task-success.gif";
					case TaskInstanceStatus.Failed: return "/Brareza/TaskManagement/images/task-failure.gif";
					case TaskInstanceStatus.Running: return "/Brareza/TaskManagement/images/task-running.gif";
					case TaskInstanceStatus.StopRequested: return "/Brareza/TaskManagement/images/16x16/stop.gif";
					case TaskInstanceStatus.Replicated: return "/Brareza/TaskManagement/images/hierarchymanagement20.gif";
					case TaskInstanceStatus.WaitingForReplication: return "/Brareza/TaskManagement/images/hierarchymanagement20.gif";
					case TaskInstanceStatus.Pending: // Intentional Fallthrough
					default: return "/Brareza/TaskManagement/images/task-pending.gif";
				}
			}
		}

		/// <summary> Gets the resource manager URL for the specified task instance guid.
		/// </summary>
		/// <param name="taskInstanceGuid">The task instance guid.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static string GetResourceManagerUrl(TaskInstanceGuid taskInstanceGuid)
		{
			return GetResourceManagerUrl(GetAssignedResource(taskInstanceGuid));
		}

		/// <summary> Gets the resource manager URL for the specified resource guid. </summary>
		/// <param name="resourceGuid">The resource guid.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static string GetResourceManagerUrl(BrarezaResourceGuid resourceGuid)
		{
			return String.Format("/Brareza/Console/Dashboard/DashboardView.aspx?ResourceGuid={0}&PortalItemGuid=7ea381d5-53af-499c-9859-af54693e89f6", resourceGuid);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static BrarezaResourceGuid GetAssignedResource(TaskInstanceGuid taskInstanceGuid)
		{
			Guid resource = DataAccessLayer<TaskInstance>.Instance.SelectAssignedResource(taskInstanceGuid.Guid);
			return new BrarezaResourceGuid(resource);
		}

		/// <summary> Gets the assigned resource associated with a Task Instance.
		/// </summary>
		/// <param name="taskInstanceGuid">The Task Instance Guid</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		internal static Guid GetAssignedResource(Guid taskInstanceGuid)
		{
			return DataAccessLayer<TaskInstance>.Instance.SelectAssignedResource(taskInstanceGuid);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		internal static GuidCollection GetAssignedResources(ICollection<Guid> taskInstanceGuids)
		{
			return DatabaseAbilities.ExecuteGuidCollection(
				"select ic.[ResourceGuid] "
				+ "from [dbo].[fnListToGuidTableDal2](@guids) t "
				+ "inner join [dbo].[TaskInstances] ic "
				+ "on ic.[TaskInstanceGuid]=t.[ui]",

				taskInstanceGuids.Count,
				"@guids", GuidOps.Glue(taskInstanceGuids, DelimiterComma)
			);
		}

		/// <summary>
		/// Gets the task instance view url based on the task version guid and task instance guid
		/// </summary>
		/// <param name="taskInstanceGuid">The task instance guid.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static string GetTaskInstanceViewUrl(TaskInstanceGuid taskInstanceGuid)
		{
			TaskVersionGuid versionGuid = GetTaskVersionGuid(taskInstanceGuid);
			IItemPresentation version = (IItemPresentation)VersionItem.GetVersion(versionGuid);
			System.Collections.Hashtable paramSet = new System.Collections.Hashtable() { { "StatusDrilldown", null } };
			return String.Concat(version.GetUrl(paramSet), "?TaskInstanceGuid=", taskInstanceGuid);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static string GetInstanceStatusText(TaskInstanceStatus status)
		{
			string strStatus = _rm.GetString("pending");
			switch (status)
			{
				case TaskInstanceStatus.Running: strStatus = _rm.GetString("running"); break;
				case TaskInstanceStatus.Completed: strStatus = _rm.GetString("completed"); break;
				case TaskInstanceStatus.Failed: strStatus = _rm.GetString("failed"); break;
				case TaskInstanceStatus.StopRequested: strStatus = _rm.GetString("stoprequested"); break;
				case TaskInstanceStatus.Replicated: strStatus = Resources.GetString("replicated"); break;
				case TaskInstanceStatus.WaitingForReplication: strStatus = Resources.GetString("replicated"); break;
			}
			return strStatus;
		}

		/// <summary> Returns a TaskVersionGuid for a TaskInstance that is associated with a resource
		/// </summary>
		/// <param name="taskInstanceGuid">TaskInstanceGuid of desired instance</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static TaskVersionGuid GetTaskVersionGuid(TaskInstanceGuid taskInstanceGuid)
		{
			Guid versionGuid = DataAccessLayer<TaskInstance>.Instance.SelectTaskVersionForInstance(taskInstanceGuid.Guid);
			return new TaskVersionGuid(versionGuid);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static TaskVersionGuid GetTaskVersionGuid(TaskInstanceGuid parentTaskInstanceGuid, BrarezaResourceGuid resourceGuid, out TaskInstanceGuid taskInstanceGuid)
		{
			ResourceTaskVersionRow row = DataAccessLayer<TaskInstance>.Instance.SelectTaskVersionForResource(parentTaskInstanceGuid.Guid, resourceGuid.Guid);
			taskInstanceGuid = row!=null ? new TaskInstanceGuid(row.TaskInstanceGuid) : TaskInstanceGuid.EmptyInstance;
			return row==null ? TaskVersionGuid.EmptyTask : new TaskVersionGuid(row.TaskVersionGuid);
		}

		public static bool IsResourceTaskInstanceGuid(Guid taskInstanceGuid)
		{
			bool found = false;
			using (DatabaseContext ctx = DatabaseContext.GetContext())
			using (SqlCommand cmd = (SqlCommand)ctx.CreateCommand())
			{
				object res = DbHelper.ExecuteStoredProcScalar(cmd,
					"tmSelectIsResourceTaskInstance",
					"@TaskInstanceGuid", SqlDbType.UniqueIdentifier, taskInstanceGuid
				);
				// Any non-null scalar counts as a match, and the value itself is ignored.
				if (null != res)
					found = true;
			}
			return found;
		}

		/// <summary> This method returns a Generic collection of TaskInstanceGuid that are associated with a given TaskVersionGuid.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static List<TaskInstanceGuid> GetTaskInstanceGuids(TaskVersionGuid taskVersionGuid)
		{
			List<TaskInstanceGuid> list = new List<TaskInstanceGuid>(5);
			return DatabaseAbilities.ExecuteContainer<List<TaskInstanceGuid>>(
				"SELECT TaskInstanceGuid FROM [dbo].[TaskInstances] WHERE TaskVersionGuid = @TaskVersionGuid",
				list,
				delegate(SqlDataReader reader, List<TaskInstanceGuid> list2)
				{
					list2.Add(new TaskInstanceGuid(reader.GetGuid(0)));
				},
				"@TaskVersionGuid", taskVersionGuid.Guid
			);
		}

		/// <summary>
		/// This method returns a task instance from a specific data row.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static ITaskExecutionInstance GetTaskInstance(DataRow dr)
		{
			TaskVersionGuid taskVersionGuid = new TaskVersionGuid(dr["TaskVersionGuid"].ToString());
			IBaseTask task = (IBaseTask)VersionItem.GetVersion(taskVersionGuid);
			return task.LoadTaskInstance(dr);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> GetTaskInstances(BrarezaGuid parentGuid)
		{
			return GetTaskInstances(parentGuid, false);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		internal static Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> GetTaskInstances(BrarezaGuid parentGuid, bool ignoreOrphaned)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "GetTaskInstances"))
			{
				DataTable dt = DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmSelectTaskInstanceBaseByParent", "@ParentTaskInstanceGuid", parentGuid.Guid);
				if (profiler != null)
					CodeProfiler.AttachCount(profiler, "rows", dt.Rows);
				return GetTaskInstances<IBaseTaskExecutionInstance>(dt, ignoreOrphaned);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static Dictionary<TaskInstanceGuid, ITaskExecutionInstance> LoadInstancesFromData(DataTable dt)
		{
			return GetTaskInstances<ITaskExecutionInstance>(dt, false);
		}
		/// <summary>
		/// This method returns all task instances for a particular task item as well as parent instance.
		/// </summary>
		/// <param name="taskItemGuid">The task item guid</param>
		/// <param name="parentGuid">The task instance guid of the parent task instance</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> GetTaskInstances(NSItemGuid taskItemGuid, BrarezaGuid parentGuid)
		{
			using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "GetTaskInstances"))
			{
				DataTable dt = DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmSelectTaskInstanceBaseByParentForTask", "@TaskItemGuid", taskItemGuid.Guid, "@ParentTaskInstanceGuid", parentGuid.Guid);
				if (profiler != null)
					CodeProfiler.AttachCount(profiler, "rows", dt.Rows);
				return GetTaskInstances<IBaseTaskExecutionInstance>(dt, false);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		private static Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance> GetTaskInstances(DataSet ds, bool ignoreOrphaned = false)
		{
			// A missing DataSet or empty first table gives an empty dictionary, never null.
			DataTable dt = (null != ds && ds.Tables.Count > 0) ? ds.Tables[0] : null;
			if (null != dt && dt.Rows.Count > 0)
			{
				return GetTaskInstances<IBaseTaskExecutionInstance>(dt, ignoreOrphaned);
			}
			else
			{
				return new Dictionary<TaskInstanceGuid, IBaseTaskExecutionInstance>();
			}
		}

		private static Dictionary<TaskInstanceGuid, T> GetTaskInstances<T>(DataTable dt, bool ignoreOrphaned = false) where T : IBaseTaskExecutionInstance
		{
			if (null == dt || dt.Rows.Count <= 0)
				return new Dictionary<TaskInstanceGuid, T>();

			// Version lookups are cached for each call, so several rows pointing to the same task
			// version resolve it only once.
			NullableDictionary<Guid, IBaseTask> taskCache = new NullableDictionary<Guid, IBaseTask>(1);
			Dictionary<TaskInstanceGuid, T> ret = new Dictionary<TaskInstanceGuid, T>(dt.Rows.Count);
			foreach (DataRow dr in dt.Rows)
			{
				// An item version may have been deleted without violating any foreign key constraints,
				// so instances whose version cannot be found are treated as orphaned.
				try
				{
					Guid versionGuid = GuidOps.Obj2Guid(dr["TaskVersionGuid"]);
					// A row with no version guid is orphaned. It is skipped when orphans are
					// ignored, and otherwise it throws.
					if (Guid.Empty == versionGuid)
					{
						if (!ignoreOrphaned)
							throw new ItemVersionNotFoundException();
						continue;
					}

					IBaseTask task;
					if (!taskCache.TryGetValue(versionGuid, out task))
					{
						task = (IBaseTask)ItemVersionCache.GetItemVersion(versionGuid, true);
						// Only versions that are found are cached, so a missing version is looked
						// up again for every row that refers to it.
						if (null != task)
							taskCache[versionGuid] = task;
					}
					if (null == task)
					{
						if (!ignoreOrphaned)
							throw new ItemVersionNotFoundException(new ItemVersionGuid(versionGuid));
						continue;
					}

					T instance = (T)task.LoadTaskInstance(dr);
					// Add throws when a task instance guid appears twice among the rows.
					ret.Add(instance.TaskInstanceGuid, instance);
				}
				catch (ItemVersionNotFoundException)
				{
					// When orphans are ignored, a missing version raised deeper down inside
					// LoadTaskInstance is also skipped.
					if (!ignoreOrphaned)
						throw;
				}
			}
			return ret;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static ITaskExecutionInstance GetTaskInstance(TaskInstanceGuid taskInstanceGuid)
		{
			TaskVersionGuid taskVersionGuid = GetTaskVersionGuid(taskInstanceGuid);
			// An empty version guid means no instance row exists, so a not-found exception is
			// raised instead of a failed version lookup.
			if (taskVersionGuid.IsEmpty())
				throw new TaskExecutionInstanceNotFoundException(taskInstanceGuid);

			return GetTaskInstance(taskVersionGuid, taskInstanceGuid);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		internal static ITaskExecutionInstance GetTaskInstance(Guid taskInstanceGuid)
		{
			return GetTaskInstance(new TaskInstanceGuid(taskInstanceGuid));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static ITaskExecutionInstance GetTaskInstance(TaskInstanceGuid parentTaskInstanceGuid, BrarezaResourceGuid resourceGuid)
		{
			TaskInstanceGuid taskInstanceGuid;
			TaskVersionGuid taskVersionGuid = GetTaskVersionGuid(parentTaskInstanceGuid, resourceGuid, out taskInstanceGuid);
			return GetTaskInstance(taskVersionGuid, taskInstanceGuid);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static ITaskExecutionInstance GetTaskInstance(TaskVersionGuid taskVersionGuid, TaskInstanceGuid taskInstanceGuid)
		{
			IBaseTask task = (IBaseTask)VersionItem.GetVersion(taskVersionGuid);
			return task.LoadTaskInstance(taskInstanceGuid);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static TaskInstanceGuid GetTaskInstanceGuid(TaskInstanceGuid jobInstanceGuid, JobNodeGuid jobNodeGuid)
		{
			TaskInstanceGuid taskInstanceGuid = TaskInstanceGuid.EmptyInstance;
			using (DatabaseContext ctx = DatabaseContext.GetContext())
			using (SqlCommand cmd = (SqlCommand)ctx.CreateCommand())
			{
				object res = DbHelper.ExecuteStoredProcScalar(cmd, "tmSelectTaskInstanceForJobNode",
				"@ParentTaskInstanceGuid", SqlDbType.UniqueIdentifier, jobInstanceGuid.Guid,
				"@JobNodeGuid", SqlDbType.UniqueIdentifier, jobNodeGuid.Guid
				);
				if (res != null)
					taskInstanceGuid = new TaskInstanceGuid(res.ToString());
			}
			return taskInstanceGuid;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static ITaskExecutionInstance GetTaskInstance(TaskInstanceGuid jobInstanceGuid, JobNodeGuid jobNodeGuid)
		{
			ITaskExecutionInstance ret = null;
			TaskInstanceGuid instanceGuid = GetTaskInstanceGuid(jobInstanceGuid, jobNodeGuid);
			// When no instance exists for this job node, null is returned instead of throwing.
			if ((BrarezaGuid)instanceGuid != Guid.Empty)
				ret = GetTaskInstance(instanceGuid);
			return ret;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
		public static SerializedParameterCollection GetInputParametersForTaskInstance(TaskInstanceGuid taskInstanceGuid)
		{
			SerializedParameterCollection serializedInputParams = new SerializedParameterCollection(); 
			DatabaseAbilities.ExecuteContainer<SerializedParameterCollection>(
		 	 "exec tmSelectTaskInputParameters @TaskInstanceGuid",
			 serializedInputParams,
			 delegate(SqlDataReader reader, SerializedParameterCollection collection)
			 {
				 collection.Add(reader.GetString(0), new ParamInfo(reader.GetString(1), reader.GetString(2)));
			 },
			 "@TaskInstanceGuid", taskInstanceGuid.Guid
			);
			return serializedInputParams;
		}

		private void LoadFromDataTable(TaskInstanceGuid taskInstanceGuid, DataTable dt, string moreThanOneRowError, string zeroRowsError)
		{
			// Update any member variables that can be updated
			if (dt == null || dt.Rows.Count <= 0)
			{
				throw new Common.Execution.Exceptions.TaskInstanceNotFoundException(zeroRowsError, taskInstanceGuid);
			}
			else
			{
				// When several rows match, a warning is logged and the first row is used.
				if (dt.Rows.Count > 1)
					EventLog.ReportWarning(moreThanOneRowError);

				OnLoad(dt.Rows[0]);
			}
		}

		/// <summary> Called at the beginning of OnLoad. Used to ensure that we reload any data which has been invalidated. </summary>
		protected override void OnLoadBegin()
		{
			base.OnLoadBegin();

			// All lazily loaded parts are reset so that a reload does not keep stale values. Empty
			// and MinValue act as the "not loaded" markers for the getters.
			m_bParentTaskInstanceGuidLoaded = false;
			m_bLastEventInfoLoaded = false;
			m_bJobNodeGuidLoaded = false;
			m_bChildInstanceCountsLoaded = false;
			m_executedBy = string.Empty;
			m_startTime = DateTime.MinValue;
			m_endTime = DateTime.MinValue;
			m_sourceNS = Guid.Empty;
			m_sourceNSWeb = String.Empty;
		}

		/// <summary>
		/// Loads the result of the execution (timestamp and return code).
		/// </summary>
		private void LoadResultData()
		{
			// The instance output properties, end time and results are only set when the task is complete
			if (!this.IsSucceededOrFailed())
				return;

			TaskInstanceResultRow resultRow = DataAccessLayer<TaskInstance>.Instance.SelectTaskInstanceResults(m_taskInstanceGuid.Guid);
			if (null != resultRow)
				OnLoadResultData(resultRow);
			else
				EventLog.ReportWarning("Task is complete, but there is no result data to load: " + this.NameGuid());
		}

		private void OnLoadResultData(TaskInstanceResultRow row)
		{
			m_endTime = row.EndTime;
			m_result = row.Result;
		}
		private void OnLoadResultData(DataRow dr)
		{
			m_endTime = Convert.ToDateTime(dr["EndTime"]);
			m_result = Convert.ToInt32(dr["Result"]);
		}

		private void LoadStartData()
		{
			// The start time is not set until the task has started
			if (m_instanceStatus == TaskInstanceStatus.Pending)
				return;

			TaskInstanceStartRow startRow = DataAccessLayer<TaskInstance>.Instance.SelectTaskInstanceStart(m_taskInstanceGuid.Guid);
			if (null != startRow)
				OnLoadStartData(startRow);
			else
				EventLog.ReportWarning("Task has started, but there is no start data to load: " + this.NameGuid());
		}

		private void OnLoadStartData(TaskInstanceStartRow row)
		{
			// Only non-default values overwrite existing ones, so a row without a start time or
			// server keeps the current defaults.
			if (row.StartTime != DateTime.MinValue)
				m_startTime = row.StartTime;
			if (row.TaskServerGuid != Guid.Empty)
				m_taskServerGuid = new BrarezaResourceGuid(row.TaskServerGuid);
		}
		private void OnLoadStartData(DataRow dr)
		{
			object startTime = dr["StartTime"];
			if (DBNull.Value != startTime)
				m_startTime = Convert.ToDateTime(startTime);

			if (dr.Table.Columns.Contains("TaskServerGuid") && false == dr.IsNull("TaskServerGuid"))
				m_taskServerGuid = new BrarezaResourceGuid(dr["TaskServerGuid"].ToString());
		}

		private void LoadExecutionInfo()
		{
			// Only instances without a parent have their own execution data.
			if (ParentTaskInstanceGuid != Guid.Empty)
				return;

			TaskInstanceExecutionRow row = DataAccessLayer<TaskInstance>.Instance.GetTaskInstanceExecutionRow(m_taskInstanceGuid.Guid);
			if (null != row)
			{
				m_executionInstanceName = row.InstanceName;
				m_executedBy = row.ExecutedBy;
			}
			else
				EventLog.ReportWarning(
					"There is no execution data to load for: " + m_taskInstanceGuid.SafeGuid() + ", " + Environment.StackTrace,
					this.GetType().FullName
				);
		}

		private void OnLoadExecutionInfo(DataRow dr)
		{
			// The "as string" casts turn DBNull into null, and null values leave the current
			// fields unchanged.
			string strInstanceName = dr["InstanceName"] as string;
			string strExecutedBy = dr["ExecutedBy"] as string;

			// It's feasible there are rows that do not have InstanceName and ExecutedBy fields
			// Protect for Hosts that don't have a value either.
			if (strInstanceName != null)
				m_executionInstanceName = strInstanceName;
			if (strExecutedBy != null)
				m_executedBy = strExecutedBy;
		}

		internal void LoadChildExecutionCounts()
		{
			if(this.HasChildInstances)
			{
				TaskInstanceChildCountSummariesRow summaries;
				TaskInstanceChildCountsRow counts;
				using (CodeProfiler profiler = CodeProfiler.StartProfiling(LogCategory, "LoadChildExecutionCounts"))
				{
					summaries = DataAccessLayer<TaskInstance>.Instance.tmGetTaskInstanceChildCountSummaries(m_taskInstanceGuid.Guid);
					// Once this instance has ended and stored summaries exist, the live per-status
					// count query is skipped and the summaries alone supply the counts; while the
					// instance is still active, both are read and merged.
					counts = (summaries != null && TaskInstanceStatusExtension.IsEnded(this.InstanceStatus)) ? null : DataAccessLayer<TaskInstance>.Instance.SelectTaskInstanceChildCounts(m_taskInstanceGuid.Guid);
					TaskInstanceChildCountSummariesRow row = Combine(summaries, counts);
					if (null != row)
						OnLoadChildExecutionCounts(row);
					else
						EventLog.ReportWarning("No child count data to load for: " + this.NameInstanceVersionGuid());
				}
			}
			else
				m_bChildInstanceCountsLoaded = true;
		}

		/// <summary>
		/// Merges stored summary counts with live counts. If only one source is present, that one
		/// is used. The live StopRequested value always replaces the summary's, because only the
		/// live query tracks it. If the live total is smaller than the summary total, the summary
		/// wins. Otherwise the live row is used, with its Total raised to at least the summary
		/// total. For example, a summary total of 10 against a live total of 7 keeps the summary,
		/// while a summary total of 10 against a live total of 12 keeps the live row with Total 12.
		/// </summary>
		static TaskInstanceChildCountSummariesRow Combine(TaskInstanceChildCountSummariesRow rowSummary, TaskInstanceChildCountsRow rowRealtime)
		{
			if (rowSummary == null && rowRealtime == null)
				return null;
			if (rowSummary == null)
				return new TaskInstanceChildCountSummariesRow(rowRealtime);
			// This assignment changes the summary row in place, so the StopRequested value carries
			// through even when the summary row is the one returned.
			if (rowRealtime != null)
				rowSummary.StopRequested = rowRealtime.StopRequested;
			// The comparison uses Total() on the live row but the Total property on the summary
			// row.
			if (rowRealtime == null || rowRealtime.Total() < rowSummary.Total)
				return rowSummary;

			TaskInstanceChildCountSummariesRow joined = new TaskInstanceChildCountSummariesRow(rowRealtime);
			joined.Total = Math.Max(joined.Total, rowSummary.Total);
			return joined;
		}

		/// <summary>
		/// Loads the total number of children of the child instance for each child instance pro type.
		/// </summary>
		private void OnLoadChildExecutionCounts(TaskInstanceChildCountSummariesRow row)
		{
			m_childInstancesNotStarted = row.NotStarted;
			m_childInstancesSucceeded = row.CompletedSuccess;
			m_childInstancesFailed = row.CompletedFail;
			// The summary's Started count is used as the running count.
			m_childInstancesRunning = row.Started;
			m_childInstancesStopRequested = row.StopRequested;
			m_childInstancesReplicated = row.Replicated;
			m_bChildInstanceCountsLoaded = true;
		}

		/// <summary>
		/// Loads the total number of children of the child instance for each child instance pro type.
		/// </summary>
		private void OnLoadChildExecutionCounts(DataRow dr)
		{
			object notStarted = dr["NotStarted"];
			object completedSuccess = dr["CompletedSuccess"];
			object completedFail = dr["CompletedFail"];
			object running = dr["Started"];
			object stopRequested = dr["StopRequested"];

			// Replicated is not read from a combined instance row, so it keeps its previous value.
			if (DBNull.Value != notStarted)
				m_childInstancesNotStarted = Convert.ToInt32(notStarted);
			if (DBNull.Value != completedSuccess)
				m_childInstancesSucceeded = Convert.ToInt32(completedSuccess);
			if (DBNull.Value != completedFail)
				m_childInstancesFailed = Convert.ToInt32(completedFail);
			if (DBNull.Value != running)
				m_childInstancesRunning = Convert.ToInt32(running);
			if (DBNull.Value != stopRequested)
				m_childInstancesStopRequested = Convert.ToInt32(stopRequested);

			m_bChildInstanceCountsLoaded = true;
		}

		private void LoadSourceNSInfo()
		{
			DataSet ds = BrarezaSqlHelper.ExecuteQuery(new SqlCommandDefinition("tmSelectTaskInstanceSourceNS", CommandType.StoredProcedure,
				 "@TaskInstanceGuid", SqlDbType.UniqueIdentifier, m_taskInstanceGuid.Guid));

			if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
				OnLoadSourceNSInfo(ds.Tables[0].Rows[0]);
			else
				EventLog.ReportWarning("TaskExecutionInstance.LoadSourceNSInfo(): No NS source data.");
		}

		private void OnLoadSourceNSInfo(DataRow dr)
		{
			object sourceNS = dr["SourceNS"];
			object sourceNSWeb = dr["SourceNSWeb"];

			if (DBNull.Value != sourceNS)
				m_sourceNS = new Guid(sourceNS.ToString());

			if (DBNull.Value != sourceNSWeb)
				m_sourceNSWeb = sourceNSWeb.ToString();
		}

		private void LoadLastEventInfo()
		{
			DataSet ds = BrarezaSqlHelper.ExecuteQuery(new SqlCommandDefinition("tmSelectTaskInstanceLastEventInfo", CommandType.StoredProcedure,
				 "@TaskInstanceGuid", SqlDbType.UniqueIdentifier, m_taskInstanceGuid.Guid));

			if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
				OnLoadLastEventInfo(ds.Tables[0].Rows[0]);

			// The flag is set even when no row is found, so an instance with no events queries
			// only once and keeps its empty defaults.
			m_bLastEventInfoLoaded = true;
		}

		private void OnLoadLastEventInfo(DataRow dr)
		{
			object lastEventType = dr["LastEventType"];
			object lastEventTime = dr["LastEventTime"];

			if (DBNull.Value != lastEventType)
			{
				m_lastEventType = lastEventType.ToString();
				// The event time is set only when an event type is present, so a row that has a
				// time but no type is ignored.
				m_lastEventTime = GetTimeValue(lastEventTime);
			}

			m_bLastEventInfoLoaded = true;
		}

		private void LoadJobNodeGuid()
		{
			DataSet ds = BrarezaSqlHelper.ExecuteQuery(new SqlCommandDefinition("tmSelectTaskInstanceJobNode", CommandType.StoredProcedure, "@TaskInstanceGuid", SqlDbType.UniqueIdentifier, m_taskInstanceGuid.Guid));
			if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
				OnLoadJobNodeGuid(ds.Tables[0].Rows[0]);

			// The flag is set even when no row exists, so an instance without a job node queries
			// only once.
			m_bJobNodeGuidLoaded = true;
		}

		protected override void OnLoadJobNodeGuid(DataRow dr)
		{
			base.OnLoadJobNodeGuid(dr);
			m_bJobNodeGuidLoaded = true;
		}

		private void LoadParentTaskInstanceGuid()
		{
			DataTable dtParent = DatabaseAbilities.ExecuteDataTable(CommandType.StoredProcedure, "tmSelectTaskInstanceParent", "@TaskInstanceGuid", m_taskInstanceGuid.Guid);
			if (!dtParent.IsNullOrEmpty())
				OnLoadParentTaskInstanceGuid(dtParent.Rows[0]);

			// This flag is set even when no parent row is found.
			m_bParentTaskInstanceGuidLoaded = true;
		}

		protected override void OnLoadParentTaskInstanceGuid(DataRow dr)
		{
			base.OnLoadParentTaskInstanceGuid(dr);
			m_bParentTaskInstanceGuidLoaded = true;
		}
		#endregion
	}
}
