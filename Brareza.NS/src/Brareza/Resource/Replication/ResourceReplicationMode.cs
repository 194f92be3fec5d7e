namespace Brareza.Resource.Replication
{
	/// <summary>
	/// Summary description for PeerMode.
	/// </summary>
	public enum ResourceReplicationMode
	{
		/// <summary>
		/// DataForwarding is 0 and so is the default mode.
		/// </summary>
		DataForwarding,		// Default
		ItemReplication		// Switched for Releases and SQL components.
	}
}
