using System.Collections.Generic;
using System.Linq;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Replication.Hierarchy
{
	// The servers of the hierarchy this server knows.
	public static class NodeManager
	{
		public static IList<HierarchyNodeItem> GetNodes()
		{
			return Item.GetItems<HierarchyNodeItem>(ItemHelper.GetGuidsByClass(typeof(HierarchyNodeItem).GUID));
		}

		// The servers below this one.
		public static IList<HierarchyNodeItem> GetChildren()
		{
			return GetNodes().Where(node => node.Relationship == HierarchyNodeRelationship.Outbound).ToList();
		}
	}
}
