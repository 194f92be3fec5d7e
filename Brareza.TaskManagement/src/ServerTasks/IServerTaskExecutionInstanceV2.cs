using Brareza.TaskManagement.Data;

namespace Brareza.TaskManagement.ServerTasks
{
#pragma warning disable 618
    /// <summary>
    /// A server task instance with the members of ITaskExecutionInstanceV2.
    /// </summary>
    public interface IServerTaskExecutionInstanceV2 : IServerTaskExecutionInstance, ITaskExecutionInstanceV2
    {
    }
#pragma warning restore 618
}
