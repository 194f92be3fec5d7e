using System;


namespace Brareza.DotNetLib.Security
{
	/// <summary>
	/// This class wraps basic authentication routines.
	/// </summary>
	public class Authentication : IDisposable
	{
		const int LOGON32_LOGON_INTERACTIVE         = 2;
		const int LOGON32_LOGON_NETWORK             = 3;
		const int LOGON32_LOGON_BATCH               = 4;
		const int LOGON32_LOGON_SERVICE             = 5;
		const int LOGON32_LOGON_UNLOCK              = 7;
		const int LOGON32_PROVIDER_DEFAULT          = 0;


		[System.Runtime.InteropServices.DllImport("advapi32.dll", SetLastError = true)]
		internal static extern bool LogonUser(string lpszUsername, 
											  string lpszDomain, 
											  string lpszPassword, 
											  int dwLogonType, 
											  int dwLogonProvider, 
											  ref IntPtr phToken);

		[System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr handle);

		public IntPtr UserLogonToken
		{
			get
			{
				return m_UserLogonToken;
			}
		}

		IntPtr m_UserLogonToken = IntPtr.Zero;

		public Authentication( string Username, string Password )
		{
			string Domain = "";
			string UserWithoutDomain = Username;
			// Only the first backslash splits: "DOM\name" gives domain "DOM" and user "name"; a
			// name without one keeps an empty domain.
			int index = Username.IndexOf('\\');
			if( -1 != index )
			{
				Domain = Username.Substring(0,index);
				UserWithoutDomain = Username.Substring(index+1);
			}
			// LogonUser writes the token straight into the field that Dispose later closes.
			bool ret = LogonUser(UserWithoutDomain, Domain, Password, LOGON32_LOGON_BATCH, LOGON32_PROVIDER_DEFAULT, ref m_UserLogonToken);
			if( ! ret )
			{
				// Read right after the failing call, because SetLastError=true keeps the error
				// code for this thread.
				int iRetVal = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				throw new System.Security.SecurityException("Unable to logon user " + Username + ", last Windows error was " + iRetVal.ToString() );
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose( bool disposing )
		{
			if( IntPtr.Zero != m_UserLogonToken )
			{
				CloseHandle(m_UserLogonToken);
				// Zeroing the field makes a later Dispose or the finalizer skip CloseHandle.
				m_UserLogonToken = IntPtr.Zero;
			}
		}

		#endregion

		~Authentication()
		{
			Dispose(false);
		}

	}
}
