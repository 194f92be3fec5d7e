namespace Brareza.NS.Replication
{
	public enum ReplicationRuleType
	{
		Item,
		Folder,
		FilterByItem,
		FilterByOrganization,
		FilterByPrivileges,
		FilterByRole
	}
}
