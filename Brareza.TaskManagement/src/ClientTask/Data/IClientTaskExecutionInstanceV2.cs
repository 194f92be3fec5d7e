using Brareza.TaskManagement.ServerTasks;

namespace Brareza.TaskManagement.ClientTask.Data
{
#pragma warning disable 618
    /// <summary>
    /// A client task instance with the members of IServerTaskExecutionInstanceV2.
    /// </summary>
    public interface IClientTaskExecutionInstanceV2 : IClientTaskExecutionInstance, IServerTaskExecutionInstanceV2
    {
    }
#pragma warning restore 618
}
