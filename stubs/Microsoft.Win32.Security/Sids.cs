// Stand-in for Microsoft.Win32.Security.Sids: well-known security identifiers.
using System.Security.Principal;

namespace Microsoft.Win32.Security
{
	public static class Sids
	{
		public static readonly SecurityIdentifier World = new SecurityIdentifier( WellKnownSidType.WorldSid, null );
	}
}
