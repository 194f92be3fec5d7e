namespace Brareza.NS.Replication.Hierarchy
{
	public enum HierarchyNodeRelationship
	{
		Inbound,
		Outbound
	}
}
