using System;

namespace Brareza.NS.AgentManagement
{
	// Protection of data exchanged with agents. The registration states match the task
	// server's EndpointTrustState values (0, 1, 2).
	public static class AgentDataProtection
	{
		public enum AgentTrustState
		{
			ManagedRegistration = 0,
			LegacyRegistration = 1,
			RevokedRegistration = 2,
			Unknown = 3,
			Untrusted = 4,
			NeverTrust = 5,
			TrustedRequest = 6,
			Iffy = 7,
			Trusted = ManagedRegistration,
			Legacy = LegacyRegistration,
			Revoked = RevokedRegistration,
			AgentTrust_Revoked = RevokedRegistration
		}
	}
}
