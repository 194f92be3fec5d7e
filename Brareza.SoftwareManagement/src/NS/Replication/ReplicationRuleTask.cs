namespace Brareza.NS.Replication
{
	public enum ReplicationRuleTask
	{
		AddOrUpdateItem,
		DeleteItem
	}
}
