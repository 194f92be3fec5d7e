using System;
using System.Collections;
using System.Xml;
using Brareza.DotNetLib;
using Brareza.DotNetLib.Collections;
using Brareza.NS;
using static Brareza.NS.Configuration.Core;
using Brareza.NS.ContextManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.UI;
using Brareza.Profiling.CodeProfiling;
using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;
using Brareza.TaskManagement.Common.Execution.Exceptions;
using Brareza.TaskManagement.Data;
using ServiceNames = Brareza.TaskManagement.Common.ServiceName;

namespace Brareza.TaskManagement.ServerTasks
{
	/// <summary>
	/// The basic task class for all Server Tasks.  Customized tasks should inherit from this class.
	/// </summary>
	[System.Runtime.InteropServices.Guid("222cbb7b-c2cb-415f-b659-c5d9f1e1249c")]
	public abstract class BaseServerTask : BaseTask, IServerTaskExecution, IBaseServerTask
	{
		private const string LogCategory = "BaseServerTask";
		/// <summary>
		/// The default is read from settings once per task object, when that object is constructed.
		/// </summary>
		private TaskKillProperties _killProperties = new TaskKillProperties
		{
			KillAfterMaxMinutes = true,
			MaxRunTimeInMinutes = DefaultTaskRuntimeMinutesMaximum
		};
		internal static int DefaultTaskRuntimeMinutesMaximum
			=> (int) Settings.GetInt("TaskRuntimeMinutesMaximum", 5, int.MaxValue, 2160);

		/// <summary>
		/// determines whether or not to kill the task after a specified amount of time
		/// </summary>
		public virtual TaskKillProperties TaskKillProperties { get { return _killProperties; } set { _killProperties = value; } }

		/// <summary>
		/// Obsoleted in 7.6. Will be made internal and reworked in a future release. Please use the property TaskKillProperties instead.
		/// </summary>
		[Obsolete("Obsoleted in 7.6. Will be made internal and reworked in a future release. Please use the property TaskKillProperties instead.")]
		public virtual int EstimatedMaximumRunTimeInMinutes
		{
			get
			{
				// Returns -1 when kill-after-timeout is off. TaskExpirationDate then falls back to
				// the settings default.
				int time = -1;
				if (TaskKillProperties.KillAfterMaxMinutes) time = TaskKillProperties.MaxRunTimeInMinutes;
				return time;
			}
		}

		internal virtual DateTime TaskExpirationDate(IBaseTaskExecutionInstance instance)
		{
			IServerTaskExecutionInstance execInstance = (IServerTaskExecutionInstance)instance;
			DateTime dtStart = execInstance.StartTime;

			// This should not happen - but in the rare cases where this file is using the ExecutionInstance object pushed to us
			// from a different thread - in 2.8 - we would really blow up in this area
			if (dtStart <= System.DateTime.MinValue)
				dtStart = System.DateTime.Now;

			// Example: a task started at 10:00 with a 60-minute limit expires at 11:00. With the
			// limit off it uses the default, for example 2160 minutes, so 36 hours later.
			return dtStart.AddMinutes((EstimatedMaximumRunTimeInMinutes > 0) ? EstimatedMaximumRunTimeInMinutes : DefaultTaskRuntimeMinutesMaximum); // Estimate ;
		}

		DateTime ITaskExecutionEngineInstanceHandlerExtension.TaskExpirationDate(IBaseTaskExecutionInstance instance)
			=> TaskExpirationDate(instance);

		internal virtual bool IsServerTypeTask => true;

		bool ITaskExecutionEngineInstanceHandlerExtension.IsServerTypeTask => IsServerTypeTask;

		protected override void OnSaveAdvancedProperties(XmlTextWriter wr)
		{
			base.OnSaveAdvancedProperties(wr);
			// Types that are not server types write no baseServerTask element, and
			// OnFromVersionXml skips reading it to match.
			if (!IsServerTypeTask) return;

			wr.WriteStartElement("baseServerTask");
			TaskKillProperties.ToXml(wr);
			wr.WriteEndElement();
		}

		protected override void OnFromVersionXml(XmlNode xn)
		{
			using (CodeProfiler.StartProfiling(LogCategory, nameof(OnFromVersionXml)))
			{
				base.OnFromVersionXml(xn);

				if (!IsServerTypeTask) return;

				// load our kill properties - else use defaults
				XmlNode killNode = xn.SelectSingleNode("baseServerTask/kill");
				// When there is no kill node, the defaults set when the object was constructed are
				// kept.
				if (killNode == null) return;

				TaskKillProperties.FromXml(killNode);
			}
		}

		protected override void OnToVersionXml(XmlTextWriter xw)
		{
			using (CodeProfiler.StartProfiling(LogCategory, nameof(OnToVersionXml)))
			{
				base.OnToVersionXml(xw);

				if (!IsServerTypeTask) return;

				xw.WriteStartElement("baseServerTask");
				TaskKillProperties.ToXml(xw);
				xw.WriteEndElement();
			}
		}

		/// <summary>
		/// This is the execute function that will check to make sure the task is expired and check for a request to stop.  
		/// OnExecute and OnStopTask should be overridden to start tasks and handle stops respectively.  
		/// Stops might also be handled through OnExecute.
		/// </summary>
		/// <param name="engine">The engine.</param>
		/// <param name="instance">The instance.</param>
		/// <param name="request">The request.</param>
		/// <returns></returns>
		public virtual ExecutionResult Execute(ITaskExecutionEngine engine, IBaseTaskExecutionInstance instance, TaskInstanceRequest request)
		{
			using (CodeProfiler profilerExecute = CodeProfiler.StartProfiling(LogCategory, nameof(Execute)))
			{
				if (profilerExecute != null)
				{
					profilerExecute.AttachItemGuid(Guid);
					profilerExecute.AttachNotEmpty("instance", ServerTaskExtensions.NameGuid(instance));
					profilerExecute.Attach("reason", request.Operation);
				}

				IServerTaskExecutionInstance inst = (IServerTaskExecutionInstance)instance;
				using (AdminDatabaseContext.GetTopContext())
				{
					// Any request that is neither a start nor a wakeup is handled as a stop.
					if (request.IsStartOrWakeup())
					{
						// ok - get the execution result
						ExecutionResult result = this.OnExecute(engine, inst, request);
						// post results if anything
						if (result == null)
							throw new Exception("You must override one of the two OnExecute methods");
						return result;
					}
					else
					{
						return this.OnStopTask(engine, inst, request);
					}
				}
			}
		}

		/// <summary>
		/// Called when Execute is called on our instance.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <returns></returns>
		protected virtual ExecutionResult OnExecute(IServerTaskExecutionInstance instance)
		{
			// should never derive, base will be called by OnExecute(..) - history
			return null;
		}

		protected virtual ExecutionResult OnStopTask(ITaskExecutionEngine engine, IServerTaskExecutionInstance instance, TaskInstanceRequest request)
		{
			using (CodeProfiler profilerStop = CodeProfiler.StartProfiling(LogCategory, nameof(OnStopTask)))
			{
				if (profilerStop != null)
				{
					profilerStop.Attach("isStopByTimeout", request.IsStopByTimeout());
					profilerStop.AttachCount("childInstancesCount", instance.ChildInstances);
				}

				// Stop instances that belong to this or our children's children.
				instance.SetStop();

				ExecutionResult result = null;

				if (request.IsStopByTimeout())
				{
					EventLog.ReportWarning("Task " + this.NameGuidVersion() + " (" + instance.StartTime + ") - has timed out.");
					// Children that are still running are the total minus those that failed,
					// succeeded or were replicated. Example: 10 total with 3, 4 and 1 finished
					// leaves 2 to kill.
					int count = instance.ChildInstancesFailed + instance.ChildInstancesSucceded + instance.ChildInstancesReplicated;
					if (count < instance.ChildInstancesTotal)
					{
						EventLog.ReportWarning("Task " + this.NameGuidVersion() + " (" + instance.StartTime + ") - killing " + (instance.ChildInstancesTotal - count) + " remaining child instances.");
						instance.KillChildInstances();
						ParameterValueCollection ErrorParameters = new ParameterValueCollection();
						ErrorParameters.Add(OutputPropertyConstants.ExceptionType, request.Reason.GetType().Name);
						// The exception type is recorded only when children were actually killed.
						// Every other stop returns the plain -1 result below.
						result = ExecutionResult.Completed(-1, false, ErrorParameters);
					}
				}

				return result ?? ExecutionResult.Completed(-1, false, null);
			}
		}

		/// <summary>
		/// Checks IsStopped to determine whether or not OnStopRequested or OnExecute responds.  OnStopRequested must return an execution result.  Preferrably a
		/// TaskStoppedException.
		/// </summary>
		/// <param name="engine">The engine.</param>
		/// <param name="instance">The instance.</param>
		/// <param name="request">The request.</param>
		/// <returns></returns>
		protected virtual ExecutionResult OnExecute(ITaskExecutionEngine engine, IServerTaskExecutionInstance instance, TaskInstanceRequest request)
		{
			using (CodeProfiler profilerOnExecute = CodeProfiler.StartProfiling(LogCategory, nameof(OnExecute)))
			{
				if (profilerOnExecute != null)
				{
					profilerOnExecute.Attach("isStopRequested", instance.IsStopped());
				}

				ExecutionResult result = null;
				// A stop flag set before execution goes to OnStopRequested, which by default
				// throws TaskStoppedException.
				if (instance.IsStopped())
					result = OnStopRequested(instance);

				// If OnStopRequested returns null, execution continues as normal.
				return result ?? OnExecute(instance);
			}
		}

		/// <summary>
		/// Called to stop execution, we should have the ability to send some data back that the derived object has set, and never assume that
		/// we "Are" done - the derived may be on some processing, BUT most likely should stop MOST of what it is doing.
		/// </summary>
		/// <param name="instance">The instance.</param>
		/// <returns></returns>
		protected virtual ExecutionResult OnStopRequested(IServerTaskExecutionInstance instance)
		{
			throw new TaskStoppedException();
		}

		public virtual void ExecutionComplete(ITaskExecutionEngine engine, IBaseTaskExecutionInstance instance)
		{
			OnExecutionComplete(engine, (IServerTaskExecutionInstance)instance);
		}

		protected virtual void OnExecutionComplete(ITaskExecutionEngine engine, IServerTaskExecutionInstance instance)
		{
		}

		protected override ITaskExecutionInstance CreateNewExecutionInstanceObject()
		{
			return new ServerTaskExecutionInstance();
		}

		public override string GetUrl(Hashtable args)
		{
			if (args.Contains("StatusDrilldown") || args.Contains("ChildStatusDrilldown"))
			{
				return "/Brareza/TaskManagement/TaskInstanceView.aspx";
			}
			else
			{
				if (args.Contains("TaskViewReadOnly"))
				{
					return "/Brareza/TaskManagement/TaskVersionView.aspx";
				}
			}

			return base.GetUrl(args);
		}

		public override TaskStatusControlClassGuid TaskInstancesStatusGridControl => new TaskStatusControlClassGuid("c99d5878-fac8-4a5c-97cc-a0ce243f99f4");

		/// <summary>
		/// Convenience method - called to execute a task instance that is currently sleeping.
		/// </summary>
		/// <param name="taskInstanceGuid">The task instance GUID.</param>
		public static void WakeTask(Guid taskInstanceGuid)
		{
			// The IF NOT EXISTS check keeps a single pending wakeup row per instance when this is
			// called more than once, although two concurrent calls are not serialized by this
			// statement.
			DatabaseAbilities.ExecuteNonQuery(
				@"IF NOT EXISTS (SELECT 1 FROM ServerTaskPendingWakeUps WHERE TaskInstanceGuid = @TaskInstanceGuid)
							INSERT INTO ServerTaskPendingWakeUps (TaskInstanceGuid) VALUES (@TaskInstanceGuid)",
				"@TaskInstanceGuid", taskInstanceGuid);
		}

		public virtual bool ShowAdvancedPlatform => false;
	}
}
