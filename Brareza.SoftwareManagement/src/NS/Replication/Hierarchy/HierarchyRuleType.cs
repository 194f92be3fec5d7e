namespace Brareza.NS.Replication.Hierarchy
{
	public enum HierarchyRuleType
	{
		UrgentTask
	}
}
