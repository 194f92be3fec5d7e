namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Enum for replications Blacklist types.
	/// </summary>
	public enum ReplicationBlacklistSetting
	{
		/// <summary>
		/// Items will be replicated no matter what.
		/// </summary>
		None,

		/// <summary>
		/// All items will Use DefaultRepliationBlacklist
		/// </summary>
		Default,

		/// <summary>
		/// Items will not replicate if they have the NoReplication replication attribute
		/// </summary>
		NoReplicationAttribute,
	}
}
