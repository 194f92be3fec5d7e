namespace Brareza.NS.Serialization
{
	// Names of the SerializationContext parameters that replication sets.
	public static class WellKnownParameter
	{
		// The guid of the server the serialized items replicate to.
		public const string ReplicationDestinationNsGuid = "ReplicationDestinationNsGuid";

		// The guids (an ICollection of Guid) of the items sent only as dependencies of other items.
		public const string ReplicationDependentItems = "ReplicationDependentItems";
	}
}
