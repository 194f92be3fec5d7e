namespace Brareza.NS.Serialization
{
	using System;
	using System.Collections.Generic;

	// What the replication serializing in the current SerializationContext has said about the items it sends.
	public static class ReplicationContext
	{
		// True unless the replication lists the item among those it sends only as dependencies of other items.
		public static bool IsNotDependent(Guid itemGuid)
		{
			SerializationContext context = SerializationContext.GetContext();
			ICollection<Guid> dependent = context == null ? null : context.Parameters[WellKnownParameter.ReplicationDependentItems] as ICollection<Guid>;
			return dependent == null || !dependent.Contains(itemGuid);
		}
	}
}
