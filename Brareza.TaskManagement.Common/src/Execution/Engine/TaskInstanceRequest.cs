using System;
using Brareza.TaskManagement.Common.Execution.Exceptions;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// An operation the engine is asked to run on a task instance. Requests read from the database are
	/// issued again by the next poll, so they may be dropped.
	/// </summary>
	public class TaskInstanceRequest
	{
		public TaskInstanceRequest(TaskInstanceGuid taskInstanceGuid, TaskInstanceOperation operation)
			: this(taskInstanceGuid, operation, false)
		{
		}

		public TaskInstanceRequest(TaskInstanceGuid taskInstanceGuid, TaskInstanceOperation operation, bool databaseSource)
		{
			TaskInstanceGuid = taskInstanceGuid;
			Operation = operation;
			DatabaseSource = databaseSource;
		}

		public TaskInstanceGuid TaskInstanceGuid { get; private set; }

		public TaskInstanceOperation Operation { get; private set; }

		public bool DatabaseSource { get; private set; }

		public bool IsDiscardable
		{
			get { return DatabaseSource; }
		}

		/// <summary>Why the instance is stopped or killed; null for other requests.</summary>
		public Exception Reason { get; set; }

		public int Retries { get; set; }

		public bool IsStartOrWakeup()
		{
			return Operation == TaskInstanceOperation.Start || Operation == TaskInstanceOperation.Wakeup;
		}

		public bool IsStopByTimeout()
		{
			return Reason is TaskKilledByTimeoutException || Reason is JobKilledByTimeoutException;
		}

		/// <summary>The exception an instance ended by this request reports.</summary>
		public Exception ResultException()
		{
			if (Reason != null)
			{
				return Reason;
			}
			return Operation == TaskInstanceOperation.Kill ? (Exception)new TaskKilledException() : new TaskStoppedException();
		}
	}
}
