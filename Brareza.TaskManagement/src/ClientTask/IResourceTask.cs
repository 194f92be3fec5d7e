using Brareza.TaskManagement.ServerTasks;

namespace Brareza.TaskManagement.ClientTask
{
    /// <summary>
    /// A task that runs on resources (computers) and that the server task engine runs.
    /// </summary>
    public interface IResourceTask : IBaseTask, IServerTaskExecution
    {
    }
}
