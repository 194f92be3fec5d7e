/*
 * Reports that a task's execution threw. The exception is kept in ExecutionException, and the
 * event wakes the parent instance.
 */
using System;
using Brareza.DotNetLib.Logging;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
    public class TaskFailedEvent : TaskEvent, ITaskDoneEvent, IWakeupTaskInstance
    {
		protected Exception m_executionException;
		public Exception ExecutionException
		{
			get { return m_executionException; }
		}

        public TaskFailedEvent(TaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentInstanceGuid,
            JobNodeGuid jobNodeGuid, Exception executionException)
            : base(taskInstanceGuid, parentInstanceGuid, jobNodeGuid)
		{
			m_executionException = executionException;
            // Status is set to Completed; the failure itself is described by ExecutionException,
            // not by Status.
            m_status = Execution.ExecutionStatus.Completed;
		}

        #region IWakeupTaskInstance

        public TaskInstanceGuid WakeupTaskInstanceGuid
        {
            get { return this.m_parentTaskInstanceGuid; }
        }

        #endregion
    }
}
