using Brareza.TaskManagement.Common.Execution;

namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	/// <summary>
	/// An event telling that a task instance has finished.
	/// </summary>
	public interface ITaskDoneEvent
	{
		TaskInstanceGuid TaskInstanceGuid { get; }
		ExecutionStatus Status { get; }
	}
}
