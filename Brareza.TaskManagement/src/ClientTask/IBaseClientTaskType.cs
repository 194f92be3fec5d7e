using Brareza.TaskManagement.TaskTypes;

namespace Brareza.TaskManagement.ClientTask
{
    /// <summary>
    /// A task type whose tasks run on client computers.
    /// </summary>
    public interface IBaseClientTaskType : IBaseTaskType
    {
    }
}
