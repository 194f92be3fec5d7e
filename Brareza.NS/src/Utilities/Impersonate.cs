using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Runs code as the service account or as given Windows credentials.
	/// </summary>
	public static class Impersonate
	{
		private const int LOGON32_LOGON_INTERACTIVE = 2;
		private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
		private const int LOGON32_PROVIDER_DEFAULT = 0;
		private const int LOGON32_PROVIDER_WINNT50 = 3;

		[DllImport( "advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode )]
		private static extern bool LogonUser( string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken );

		[DllImport( "kernel32.dll", SetLastError = true )]
		private static extern bool CloseHandle( IntPtr handle );

		/// <summary>
		/// True when the thread runs as the process (service) identity.
		/// </summary>
		public static bool IsCurrentUserServiceAccount()
		{
			try
			{
				return WindowsIdentity.GetCurrent( true ) == null;
			}
			catch ( NotImplementedException )
			{
				// Mono has no thread impersonation: threads always run as the process identity.
				return true;
			}
		}

		/// <summary>
		/// Reverts the thread to the service account until the context is disposed.
		/// </summary>
		public static ImpersonationContext ImpersonateAsSvc()
		{
			return new ImpersonationContext( IsCurrentUserServiceAccount() ? null : WindowsIdentity.Impersonate( IntPtr.Zero ), null );
		}

		/// <summary>
		/// Agent connectivity runs under the service account's credentials.
		/// </summary>
		public static ImpersonationContext AsAgentConnectivity()
		{
			return ImpersonateAsSvc();
		}

		public static ImpersonationContext ImpersonateUser( string userName, string password, string domain )
		{
			return Logon( userName, password, domain, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT );
		}

		/// <summary>
		/// Uses the credentials for outbound network access only (the local identity stays).
		/// <paramref name="userName"/> may be given as domain\user.
		/// </summary>
		public static ImpersonationContext ImpersonateNewCredentialsUser( string userName, string password )
		{
			string domain = null;
			int slash = userName.IndexOf( '\\' );
			if ( slash >= 0 )
			{
				domain = userName.Substring( 0, slash );
				userName = userName.Substring( slash + 1 );
			}
			return Logon( userName, password, domain, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50 );
		}

		private static ImpersonationContext Logon( string userName, string password, string domain, int logonType, int provider )
		{
			IntPtr token;
			if ( !LogonUser( userName, domain, password, logonType, provider, out token ) )
				throw new Win32Exception( Marshal.GetLastWin32Error() );
			try
			{
				WindowsIdentity identity = new WindowsIdentity( token );
				return new ImpersonationContext( identity.Impersonate(), identity );
			}
			finally
			{
				CloseHandle( token );
			}
		}
	}
}
