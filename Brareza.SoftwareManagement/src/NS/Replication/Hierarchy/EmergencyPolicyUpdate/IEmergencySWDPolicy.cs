namespace Brareza.NS.Replication.Hierarchy.EmergencyPolicyUpdate
{
	/// <summary>
	/// Marks a software delivery policy that emergency policy updates push down the hierarchy.
	/// </summary>
	public interface IEmergencySWDPolicy
	{
	}
}
