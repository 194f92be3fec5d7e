using System;
using System.Runtime.InteropServices;
using Brareza.Common;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Controls whether an item is replicated and records where the replicated copy came from.
	/// </summary>
	[Guid("6635A20C-4B0C-4705-B837-5FBCCC1BE97D")]
	public interface IItemReplication
	{
		/// <summary>
		/// When this method returns false, the item is not replicated.
		/// </summary>
		bool IsReplicable { get; }

		/// <summary>
		/// Return the hash for a given replication item.
		/// </summary>
		string GetHashString();

		/// <summary>
		/// Items that have to be present at the destination before this item can be replicated.
		/// </summary>
		GuidCollection GetDependentItems();

		/// <summary>
		/// Replication source, where the replication happened.
		/// </summary>
		Guid ReplicationSourceNSGuid { get; }

		/// <summary>
		/// Replication source, where the replication happened.
		/// </summary>
		string ReplicationSourceNSName { get; }

		/// <summary>
		/// Replication source, where the replication happened.
		/// </summary>
		string ReplicationSourceNSUrl { get; }

		/// <summary>
		/// Original server, where the entity change originated.
		/// </summary>
		Guid ReplicationOriginNSGuid { get; }

		/// <summary>
		/// Original server, where the entity change originated.
		/// </summary>
		string ReplicationOriginNSName { get; }

		/// <summary>
		/// Original server, where the entity change originated.
		/// </summary>
		string ReplicationOriginNSUrl { get; }
	}
}
