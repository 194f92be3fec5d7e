namespace Brareza.TaskManagement.Common.Execution.Engine
{
	public interface ITaskExecutionEngine
	{
	}
}
