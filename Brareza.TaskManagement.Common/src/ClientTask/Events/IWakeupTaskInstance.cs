namespace Brareza.TaskManagement.Common.ClientTask.Events
{
	/// <summary>
	/// An event that wakes the task instance it names.
	/// </summary>
	public interface IWakeupTaskInstance
	{
		TaskInstanceGuid WakeupTaskInstanceGuid { get; }
	}
}
