namespace Brareza.NS.ServiceSupport
{
    using Threading;

    /// <summary>
    /// This service represents an interface to the internal 3<sup>rd</sup> Replication Service that will be loaded when an import has been
    /// initiated.  The services will automatically be passed a reference to this service at load time.  If a service contains the
    /// following function, it will be passed a valid service object:
    /// <code>
    ///  public void SetReplicationService(IReplicationService();
    /// </code>
    /// Replication servies should only load providers and configure themselves for replication during the SetReplicationService()
    /// call.  Any object/data dependency / replication / upgrade concerns such be handled by the generial IThreadService.Start()
    /// call.
    /// </summary>
    public interface IReplicationService
    {
        /// <summary>
        /// The type argument is chosen by the caller and must implement IReplicationThread.
        /// </summary>
        T GetReplicationThread<T>(string jobId) where T : IReplicationThread;
    }
}
