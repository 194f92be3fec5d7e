using System;

namespace Brareza.NS.ItemManagement
{
	// The item's stored (not localized) name, the replication direction it reports, and new instances under a given guid.
	public partial class Item
	{
		public virtual string InvariantName
		{
			get { return Name; }
		}

#pragma warning disable 618
		[Obsolete("Hierarchy filters now decide upon item replication direction", false)]
		public virtual ReplicationDirection ReplicationDirection
		{
			get { return IsReplicable ? ReplicationDirection.rdDown : ReplicationDirection.rdNotReplicated; }
		}
#pragma warning restore 618

		// An uncreated instance of the class that takes the given item guid when it is created.
		public static Item CreateInstance(Guid classGuid, Guid itemGuid)
		{
			Item item = CreateInstance(classGuid);
			item.Guid = itemGuid;
			return item;
		}
	}
}
