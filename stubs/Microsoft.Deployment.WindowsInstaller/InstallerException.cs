// Stand-in for Microsoft.Deployment.WindowsInstaller.InstallerException: the error of a failed Windows Installer call.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
	public class InstallerException : Exception
	{
		public InstallerException( string msg ) : base( msg )
		{
		}

		internal static InstallerException NoMsi( string what )
		{
			return new InstallerException( what + ": reading a Windows Installer database needs Windows' msi.dll, which this platform lacks" );
		}
	}
}
