namespace Brareza.TaskManagement.TaskTypes
{
    /// <summary>
    /// A task type whose tasks run on the server.
    /// </summary>
    public interface IBaseServerTaskType : IBaseTaskType
    {
    }
}
