using System;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.Replication.Hierarchy
{
	public static class HierarchyRuleHelper
	{
		/// <summary>
		/// A rule deleting on the destination server the items deleted on this one (the ItemDeleted
		/// table); every destination gets the same deletions.
		/// </summary>
		public static StandardReplicationRule PopulateItemDeletionsRule(Guid serverGuid, ReplicationRuleType type)
		{
			return new StandardReplicationRule(Guid.NewGuid(), type, ReplicationRuleTask.DeleteItem,
				DatabaseAbilities.ExecuteGuidSet("select distinct [ItemGuid] from ItemDeleted", 16));
		}
	}
}
