namespace Brareza.TaskManagement.ClientTask
{
    /// <summary>
    /// A task that runs on resources (computers).
    /// </summary>
    public interface IResourceTask : IBaseTask
    {
    }
}
