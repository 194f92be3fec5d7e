using Brareza.TaskManagement.Common.Execution.Engine;

namespace Brareza.TaskManagement.ServerTasks
{
    /// <summary>
    /// A task the server task engine runs.
    /// </summary>
    public interface IServerTaskExecution : ITaskExecutionEngineInstanceHandler, ITaskExecutionEngineInstanceHandlerExtension
    {
    }
}
