namespace Brareza.NS.Hosting
{
    /// <summary>
    /// Designed to be used in manager, and provided by NSHost object
    /// </summary>
    /// <remarks>
    /// Singleton is internal and won't cross NSHost bounderies
    /// </remarks>
    public interface IHostManager
    {
        /// <summary>
        /// Get all registered singlecall and service objects.
        /// </summary>
        HostedObject[] GetHostedObjects();
    }
}
