using System;

namespace Brareza.TaskManagement.Jobs
{
	/// <summary>
	/// Use this class for the Job ServerTaskJobNodeExecutionBase.CheckTaskFailures
	/// 
	/// Contains members to set when the job should end due to the failure of a child task (Example: in fail sub-task mode)
	/// </summary>
	[Serializable]
	public class ServerJobFailedOnTaskException : Exception
	{
		/// <summary>
		/// Return code of the failed child task, handed back as the job's own result when the job
		/// is ended early.
		/// </summary>
		protected int m_returnValue;
		public int ReturnValue
		{
			get { return m_returnValue; }
			set { m_returnValue = value; }
		}

		/// <summary>
		/// Starts as the empty instance so a default-constructed exception never reports a task
		/// that did not fail.
		/// </summary>
		protected TaskManagement.Common.TaskInstanceGuid m_failedTaskInstanceGuid = TaskManagement.Common.TaskInstanceGuid.EmptyInstance;
		public TaskManagement.Common.TaskInstanceGuid FailedTaskInstanceGuid
		{
			get { return m_failedTaskInstanceGuid; }
			set { m_failedTaskInstanceGuid = value; }
		}

		public ServerJobFailedOnTaskException() : base() {}

		/// <summary>
		/// Thrown from CheckTaskFailures so the whole job stops, not just the current node.
		/// </summary>
		public ServerJobFailedOnTaskException( int returnValue, TaskManagement.Common.TaskInstanceGuid failedTaskInstanceGuid ) : base() 
		{
			m_returnValue = returnValue;
			m_failedTaskInstanceGuid = failedTaskInstanceGuid;
		}
	}
}
