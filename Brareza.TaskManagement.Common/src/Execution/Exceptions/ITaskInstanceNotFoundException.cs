namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
	public interface ITaskInstanceNotFoundException
	{
		TaskInstanceGuid NotFoundTaskInstanceGuid { get; }
	}
}
