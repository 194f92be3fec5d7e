/*
 * Represents a server-side task instance whose lifecycle is kept in the database through data
 * access layer calls and queued request rows. Creation inserts a state record and a Start request,
 * then prompts the server task manager to look for work. Stop and kill set the status to
 * StopRequested and queue requests that carry that status. Completion deletes the state record,
 * marks the instance complete, closes the run summary for top-level instances and queues an Update
 * request for any parent. The state object is loaded lazily, shared across threads through
 * double-checked locking, and disposed with the instance.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Logging;
using Brareza.DotNetLib.Threading;

using Brareza.NS;
using Brareza.NS.Configuration;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.ResourceManagement;

using Brareza.Profiling;

using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Data;

using Brareza.TaskManagement.DAL;
using Brareza.TaskManagement.Message;
using Brareza.TaskManagement.UI.TaskControls;
using EventLog = Brareza.NS.Logging.EventLog;
using CodeProfiling = Brareza.Profiling.CodeProfiling;

namespace Brareza.TaskManagement.ServerTasks
{
	public class ServerTaskExecutionInstance : TaskExecutionInstance, IServerTaskExecutionInstanceV2, IServerTaskExecutionInstance, ITaskExecutionInstanceV2, ITaskExecutionInstance, IBaseTaskExecutionInstance, IServerTaskExecutionInstanceRunSummary
	{
		private const string LogCategory = "ServerTaskExecutionInstance";


		private static readonly TaskInstanceDetailControlClassGuid TaskInstanceDetailControlClassGuid = new TaskInstanceDetailControlClassGuid(typeof(BasicServerTaskStatusControl).GUID);
				
		/// <summary>
		/// Built from a literal GUID string, unlike the two neighbouring control GUIDs, which come
		/// from a control type's GUID.
		/// </summary>
		private static readonly TaskChildInstanceGridClassGuid ChildTaskInstanceGridControlClassGuid = new TaskChildInstanceGridClassGuid("ff710729-f246-42e6-a2d5-eecb9979c19f");
		
		private static readonly TaskChildInstanceStatusClassGuid BaseChildTaskStatusControlClassGuid = new TaskChildInstanceStatusClassGuid(typeof(BaseChildTaskStatusControl).GUID);
		
		
		/// <summary>
		/// Assigned either by OnCreate for a new instance or lazily by CurrentState for an existing
		/// one, and released in Dispose.
		/// </summary>
		protected ServerTaskInstanceState m_state;
		public ServerTaskInstanceState CurrentState
		{
			get
			{
				// Fast path without locking; once the state is set, every later read returns the
				// same object.
				if (m_state != null)
				{
					return m_state;
				}
				lock (this)
				{
					// Checked again under the lock so that two threads arriving together load the
					// state only once.
					if (m_state != null)
					{
						return m_state;
					}
					
					var state = ServerTaskInstanceState.Load(TaskInstanceGuid);
					
					// Ensures the loaded object's writes are visible before the reference is
					// published to threads reading the unlocked fast path.
					Thread.MemoryBarrier();
					
					return m_state = state;
				}
			}
		}

		public override TaskInstanceDetailControlClassGuid TaskInstanceStatusDetailControl
		{
			get
			{
				return TaskInstanceDetailControlClassGuid;
			}
		}

		public override TaskChildInstanceGridClassGuid TaskChildInstanceGridControl
		{
			get
			{
				return ChildTaskInstanceGridControlClassGuid;
			}
		}

		public override TaskChildInstanceStatusClassGuid TaskChildInstanceStatusControl
		{
			get { return BaseChildTaskStatusControlClassGuid; }
		}

		/// <summary>
		/// Because this is false, UpdateTaskInstanceSummary writes nothing and OnMerge stops before
		/// the child instances unless a subclass overrides it.
		/// </summary>
		protected override bool HasChildInstances
		{
			get { return false; }
		}

		/// <summary>
		/// Runs the base creation first, then inserts a fresh state with an empty table and a Start
		/// request. A run summary is opened only for a top-level instance.
		/// </summary>
		protected override void OnCreate(DatabaseContext ctx)
		{
			base.OnCreate(ctx);

			m_state = new ServerTaskInstanceState(m_taskInstanceGuid, new Hashtable());
			m_state.Insert(ctx);

			this.InsertStartRequest(ctx);

			if (ShouldUpdateTaskRunSummary)
				DataAccessLayer<DAL.TaskSummaryData>.Instance.StartTaskInstanceSummary(this.m_taskInstanceGuid.Guid, m_taskVersionGuid.Guid, Name, ExecutedBy, DateTime.Now);
		}

		public override void Create()
		{
			using (CodeProfiling.CodeProfiler.StartProfiling(LogCategory, "Create"))
			{
				base.Create();

				// Runs only after the base creation has returned, so the manager's check comes
				// after creation has finished.
				ServerTaskManager.CheckForTasksToProcess();
			}
		}

		/// <summary>
		/// The current status is sent only when updateInstanceStatus is true. Stop and kill pass
		/// true, so StopRequested is stored; Start and Delete pass null.
		/// </summary>
		protected virtual void InsertTaskInstanceRequest(DatabaseContext ctx, TaskInstanceOperation operation, bool updateInstanceStatus)
		{
			DataAccessLayer<TaskInstance>.Instance.InsertServerTaskInstanceRequest(this.m_taskInstanceGuid.Guid, (int)operation, updateInstanceStatus ? new int?((int)this.InstanceStatus) : null);
		}

		protected override void InsertDeleteRequest(DatabaseContext ctx)
		{
			InsertTaskInstanceRequest(ctx, TaskInstanceOperation.Delete, false);
		}

		protected virtual void InsertStartRequest(DatabaseContext ctx)
		{
			InsertTaskInstanceRequest(ctx, TaskInstanceOperation.Start, false);
		}

		protected override void OnComplete(DatabaseContext ctx, int returnCode, bool success)
		{
			base.OnComplete(ctx, returnCode, success);
			// Going through CurrentState loads the state if it is not yet cached, so the delete
			// also works for an instance that was loaded rather than created here.
			CurrentState.Delete(ctx);

			DataAccessLayer<TaskInstance>.Instance.CompleteServerTaskInstance(this.m_taskInstanceGuid.Guid);
			if (this.ShouldUpdateTaskRunSummary)
			{
				DataAccessLayer<DAL.TaskSummaryData>.Instance.CompleteTaskInstanceSummary(this.m_taskInstanceGuid.Guid, this.EndTime, (int)this.InstanceStatus);
				this.UpdateTaskInstanceSummary();
			}

			// Notifies a parent only when one is recorded and a manager instance exists, by
			// queueing an Update request for the parent.
			if (m_parentTaskInstanceGuid != Guid.Empty && ServerTaskManager.Instance != null)
			{
				ServerTaskManager.Instance.AddTaskInstanceRequest(new TaskInstanceRequest(new TaskInstanceGuid(m_parentTaskInstanceGuid), TaskInstanceOperation.Update, false));
			}
		}

		protected override void OnTaskCompleteCommitted(ExecutionResult result)
		{
			try
			{
				// Logged as a warning only when the status is Failed and as information otherwise.
				// The total time is measured from StartTime to now.
				EventLog.ReportEvent(m_instanceStatus == TaskInstanceStatus.Failed ? EventLog.SEVERITY_WARNING : EventLog.SEVERITY_INFORMATION, LogCategory, String.Concat(this.NameHandlerTypeAbstract(false), " instance is completed: ", this.NameInstanceVersionGuid(), ", started at ", StartTime, ", status=", m_instanceStatus, ", total time=", DateTime.Now - StartTime));

				// An "@Exception" output property selects the exception message over the completed
				// message.
				if (result.HaveOutputProperty("@Exception"))
				{
					TaskExceptionMessage.RaiseMessage(TaskVersionGuid, TaskInstanceGuid);
				}
				else
				{
					TaskCompletedMessage.RaiseMessage(TaskVersionGuid, TaskInstanceGuid);
				}
			}
			catch (Exception x)
			{
				// Reporting failures are caught here, so the manager check below still runs.
				EventLog.ReportException("Error raising message for instance: " + this, x);
			}

			ServerTaskManager.CheckForTasksToProcess();
		}

		[Obsolete("Obsoleted in 8.0. Not used anymore. Will be removed in a future release. To put the task instance to sleep, please return the instance of type 'Brareza.TaskManagement.Common.Execution.ExecutionResult' by calling it static method 'Sleep()' from the overriden method 'Brareza.TaskManagement.ServerTasks.BaseServerTask.OnExecute' of a task handler if the task instance is not completed yet.")]
		public virtual void Sleep(ExecutionResult result)
		{
			throw new NotSupportedException("Obsoleted in 8.0. Not used anymore. Will be removed in a future release. To put the task instance to sleep, please return the instance of type 'Brareza.TaskManagement.Common.Execution.ExecutionResult' by calling it static method 'Sleep()' from the overriden method 'Brareza.TaskManagement.ServerTasks.BaseServerTask.OnExecute' of a task handler if the task instance is not completed yet.");
		}

		public virtual void MarkAsRunning(bool updateStartTime)
		{
			this.m_instanceStatus = TaskInstanceStatus.Running;
			if (updateStartTime)
			{
				if (this.m_taskServerGuid.IsNullOrEmpty())
				{
					this.m_taskServerGuid = new BrarezaResourceGuid(Core.NSResourceGuid);
				}
				this.m_startTime = DateTime.Now;
			}

			// The start time goes to the database only when it was just updated; otherwise null is
			// passed. The server GUID is passed on every call.
			DataAccessLayer<TaskInstance>.Instance.UpdateServerTaskRunState(this.TaskInstanceGuid.Guid, (int)this.m_instanceStatus, updateStartTime ? new DateTime?(this.m_startTime) : null, this.m_taskServerGuid.Guid);

			if (ServerTaskVerboseLevel.High)
			{
				EventLog.ReportProfile("Task Instance marked as running: " + this.NameInstanceVersionGuid() + ", start time " + this.m_startTime);
			}
		}

		protected override void InsertStopRequest(DatabaseContext ctx)
		{
			// The status is set before the request is inserted because the request is written with
			// the current status.
			this.m_instanceStatus = TaskInstanceStatus.StopRequested;
			InsertTaskInstanceRequest(ctx, TaskInstanceOperation.StopRequest, true);
		}

		protected override void InsertKillRequest(DatabaseContext ctx)
		{
			// A kill records the same StopRequested status as a stop and differs only in the
			// queued operation.
			this.m_instanceStatus = TaskInstanceStatus.StopRequested;
			InsertTaskInstanceRequest(ctx, TaskInstanceOperation.Kill, true);
		}

		protected virtual bool ShouldUpdateTaskRunSummary
		{
			// Only instances with an empty parent GUID keep a run summary; children reach their
			// parent through the Update request queued in OnComplete.
			get { return Guid.Empty == ParentTaskInstanceGuid; }
		}

		public virtual void UpdateTaskInstanceSummary()
		{
			if (ShouldUpdateTaskRunSummary && this.HasChildInstances)
			{
				// Failed and stop-requested children are counted together in one column; for
				// example, 2 failed and 1 stop-requested are written as 3.
				DataAccessLayer<DAL.TaskSummaryData>.Instance.UpdateInstanceChildCountSummary(this.m_taskInstanceGuid.Guid, this.ChildInstancesTotal, this.ChildInstancesSucceded, this.ChildInstancesFailed + this.ChildInstancesStopRequested, this.ChildInstancesRunning, this.ChildInstancesNotStarted, this.ChildInstancesReplicated);
			}
		}

		public override string ToString()
		{
			return this.NameGuid();
		}

		public override void OnMerge(ITsResourceMergeRequest req)
		{
			// The resource GUID is replaced only when the merge source matches the instance's
			// current resource.
			if (req.SourceResource == this.m_resourceGuid.SafeGuid())
			{
				this.m_resourceGuid = new BrarezaResourceGuid(req.TargetResource);

				if (LogHelper.ClientTaskServer > 0 && SellarixLog.IsTrace)
				{
					SellarixLog.ReportTraceWithSource(GetType().Name, "(merge) task instance merge handled: " + this + ", " + req);
				}
			}
		
			if (!HasChildInstances)
			{
				return;
			}

			TsResourceMergeHelper.OnMerge<IBaseTaskExecutionInstance>(req, ChildInstances.Values, "task instance child", GetType().FullName, LogHelper.BaseClientTaskReporting);
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Placed in try so that base.Dispose still runs if disposing the state throws.
				SafeOps.SafeDispose(ref m_state);
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
