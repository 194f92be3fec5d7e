namespace Brareza.NS.Replication.Hierarchy
{
	public enum HierarchyReplicationDirection
	{
		Inbound,
		Outbound,
		NsAndDownstreams
	}
}
