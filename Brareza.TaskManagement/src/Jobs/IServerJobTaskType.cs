namespace Brareza.TaskManagement.Jobs
{
    /// <summary>
    /// The task type of server jobs.
    /// </summary>
    public interface IServerJobTaskType : IBaseJobTaskType
    {
    }
}
