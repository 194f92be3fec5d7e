namespace Brareza.TaskManagement.Common.Data
{
	/// <summary>
	/// Kind of a task instance, stored as int (InstanceTypeInt). Normal client instances are the ones
	/// with child instances.
	/// </summary>
	public enum TaskExecutionInstanceType
	{
		Server = 0,
		Client = 1,
		Normal = 2
	}
}
