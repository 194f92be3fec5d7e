/*
 * Two enums: a byte-sized three-value row state (Inactive, Discovering, Pushing) and a fidelity
 * scale from None to High.
 */
using Brareza.NS.Logging;

namespace Brareza.NS.AgentManagement.ClientPushInstall
{
	internal enum EAgentPushRowState : byte
	{
		Inactive = 0,
		Discovering = 1,
		Pushing = 2
	}
	internal enum EAgentPushDataDiscoveryFidelity
	{
		None   = 0,
		Low    = 1,
		Medium = 2,
		High   = 3
	}
}
