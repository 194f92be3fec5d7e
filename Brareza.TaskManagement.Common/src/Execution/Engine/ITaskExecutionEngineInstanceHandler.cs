using Brareza.TaskManagement.Common.Data;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// Runs the instances of one task type for the engine.
	/// </summary>
	public interface ITaskExecutionEngineInstanceHandler
	{
		ExecutionResult Execute(ITaskExecutionEngine engine, IBaseTaskExecutionInstance instance, TaskInstanceRequest request);
		void ExecutionComplete(ITaskExecutionEngine engine, IBaseTaskExecutionInstance instance);
	}
}
