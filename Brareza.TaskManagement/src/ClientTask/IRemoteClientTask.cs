using Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks;

namespace Brareza.TaskManagement.ClientTask
{
    /// <summary>
    /// A client task that the agent runs remotely.
    /// </summary>
    public interface IRemoteClientTask : IClientTask, IRemoteClientTaskBase
    {
    }
}
