using System;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.Replication.Hierarchy
{
	/// <summary>
	/// A server of the hierarchy as seen from this one.
	/// </summary>
	public class HierarchyNodeItem : Item
	{
		public Guid ServerGuid { get; set; }
		public HierarchyNodeRelationship Relationship { get; set; }
		public string ServerName { get; set; }
	}
}
