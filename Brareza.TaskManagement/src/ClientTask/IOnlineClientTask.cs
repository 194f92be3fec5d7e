namespace Brareza.TaskManagement.ClientTask
{
    /// <summary>
    /// A client task that runs only on computers that are online.
    /// </summary>
    public interface IOnlineClientTask : IRemoteClientTask
    {
    }
}
