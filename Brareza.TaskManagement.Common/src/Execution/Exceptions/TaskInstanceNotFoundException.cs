using System;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
	/// <summary>
	/// Thrown when a task instance can not be found; carries the id that was looked for.
	/// </summary>
	[Serializable]
	public class TaskInstanceNotFoundException : Exception, ITaskInstanceNotFoundException
	{
		public TaskInstanceNotFoundException() { }

		public TaskInstanceNotFoundException( TaskInstanceGuid notFoundTaskInstanceGuid )
		{
			NotFoundTaskInstanceGuid = notFoundTaskInstanceGuid;
		}

		public TaskInstanceNotFoundException( string message, TaskInstanceGuid notFoundTaskInstanceGuid )
			: base( message )
		{
			NotFoundTaskInstanceGuid = notFoundTaskInstanceGuid;
		}

		public TaskInstanceGuid NotFoundTaskInstanceGuid { get; set; } = TaskInstanceGuid.EmptyInstance;
	}
}
