using Brareza.Common;

namespace Brareza.NS.Replication
{
	/// <summary>
	/// Replicates the given data classes of the given resources.
	/// </summary>
	public class ResourceDataReplicationRule : ReplicationRule
	{
		public ResourceDataReplicationRule(GuidCollection resources, GuidCollection dataClasses, int verificationLevel)
		{
			Resources = resources;
			DataClasses = dataClasses;
			VerificationLevel = verificationLevel;
		}

		public GuidCollection Resources { get; private set; }
		public GuidCollection DataClasses { get; private set; }
		public int VerificationLevel { get; private set; }
		public bool Relocate { get; set; }
	}
}
