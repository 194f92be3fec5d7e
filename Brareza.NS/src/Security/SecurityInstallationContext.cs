using System;
using System.Security.Principal;

namespace Brareza.NS.Security
{
	// The security context an installation runs under until disposed.
	public static class SecurityInstallationContext
	{
		// With asInstallingUser the installing user's identity is the security context; the
		// context before is restored on dispose either way.
		public static IDisposable CreateContext(bool asInstallingUser)
		{
			return SecurityContextManager.Secure(asInstallingUser ? ESecurityContextMode.SecurityContext : ESecurityContextMode.None, WindowsIdentity.GetCurrent());
		}
	}
}
