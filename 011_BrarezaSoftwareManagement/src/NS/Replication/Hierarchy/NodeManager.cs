using System.Collections.Generic;
using System.Linq;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Replication.Hierarchy
{
	/// <summary>
	/// The servers of the hierarchy this server knows.
	/// </summary>
	public static class NodeManager
	{
		public static IList<HierarchyNodeItem> GetNodes()
		{
			return Item.GetItems<HierarchyNodeItem>(ItemHelper.GetGuidsByClass(typeof(HierarchyNodeItem).GUID));
		}

		/// <summary>
		/// The servers below this one.
		/// </summary>
		public static IList<HierarchyNodeItem> GetChildren()
		{
			return GetNodes().Where(node => node.Relationship == HierarchyNodeRelationship.Outbound).ToList();
		}
	}
}
