/*
 * Holds a single string constant naming the agent identity.
 */
namespace Brareza.NS.Utilities.AgentSite
{
	public static class AgentIdentity
	{
		#region Constants

		public const string AgentIdentityFriendlyName = "NS Agent Identity";

		#endregion	// Constants
	}
}
