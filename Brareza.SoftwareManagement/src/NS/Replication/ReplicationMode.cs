namespace Brareza.NS.Replication
{
	public enum ReplicationMode
	{
		EnhancedReplication
	}
}
