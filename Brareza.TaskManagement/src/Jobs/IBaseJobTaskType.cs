using Brareza.TaskManagement.TaskTypes;

namespace Brareza.TaskManagement.Jobs
{
    /// <summary>
    /// A task type whose tasks are jobs.
    /// </summary>
    public interface IBaseJobTaskType : IBaseTaskType
    {
    }
}
