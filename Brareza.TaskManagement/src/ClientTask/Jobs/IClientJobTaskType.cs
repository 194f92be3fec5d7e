using Brareza.TaskManagement.Jobs;

namespace Brareza.TaskManagement.ClientTask.Jobs
{
    /// <summary>
    /// The task type of client jobs.
    /// </summary>
    public interface IClientJobTaskType : IBaseJobTaskType, IBaseClientTaskType
    {
    }
}
