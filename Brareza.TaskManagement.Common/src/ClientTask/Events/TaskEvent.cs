/*
 * Abstract base for task lifecycle events, holding the instance, parent instance and job node
 * guids plus an execution status. Status has no setter, so only subclass code can set it. The
 * parameterless constructor fills the guids with new values and EmptyNode rather than leaving them
 * null.
 */
using System;
using Brareza.DotNetLib.EventSystem;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	[Serializable]
	public abstract class TaskEvent : BaseEvent
	{
		protected TaskInstanceGuid m_taskInstanceGuid;
		protected TaskInstanceGuid m_parentTaskInstanceGuid;
		protected JobNodeGuid m_jobNodeGuid;
        /// <summary>
        /// Stays at the enum default unless a subclass constructor assigns it.
        /// </summary>
        protected Execution.ExecutionStatus m_status;

        public Execution.ExecutionStatus Status
        {
            get { return m_status; }
        }

        public TaskInstanceGuid TaskInstanceGuid
        {
            get { return m_taskInstanceGuid; }
        }

		public TaskInstanceGuid ParentTaskInstanceGuid
		{
			get { return m_parentTaskInstanceGuid; }
		}

		public JobNodeGuid JobNodeGuid
		{
			get { return m_jobNodeGuid; }
		}

		public TaskEvent() 
		{
			m_taskInstanceGuid = new TaskInstanceGuid();
			m_parentTaskInstanceGuid = new TaskInstanceGuid();
			m_jobNodeGuid = JobNodeGuid.EmptyNode;
		}

		public TaskEvent( TaskInstanceGuid taskInstanceGuid, TaskInstanceGuid parentTaskInstanceGuid, JobNodeGuid jobNodeGuid )
		{
			m_taskInstanceGuid = taskInstanceGuid;
			m_parentTaskInstanceGuid = parentTaskInstanceGuid;
			m_jobNodeGuid = jobNodeGuid;
		}
	}
}
