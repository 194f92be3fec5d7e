namespace Brareza.NS.Serialization
{
	/// <summary>
	/// Names of the SerializationContext parameters that replication sets.
	/// </summary>
	public static class WellKnownParameter
	{
		/// <summary>
		/// The guid of the server the serialized items replicate to.
		/// </summary>
		public const string ReplicationDestinationNsGuid = "ReplicationDestinationNsGuid";

		/// <summary>
		/// The guids (an ICollection of Guid) of the items sent only as dependencies of other items.
		/// </summary>
		public const string ReplicationDependentItems = "ReplicationDependentItems";
	}
}
