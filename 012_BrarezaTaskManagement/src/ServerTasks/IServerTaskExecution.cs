using Brareza.TaskManagement.Common;
using Brareza.TaskManagement.Common.Data;
using Brareza.TaskManagement.Common.Execution;
using Brareza.TaskManagement.Common.Execution.Engine;

namespace Brareza.TaskManagement.ServerTasks
{
    /// <summary>
    /// A task the server task engine runs.
    /// </summary>
    public interface IServerTaskExecution
    {
        ExecutionResult Execute(ITaskExecutionEngine engine, IBaseTaskExecutionInstance instance, TaskInstanceRequest request);

        void ExecutionComplete(ITaskExecutionEngine engine, IBaseTaskExecutionInstance instance);
    }
}
