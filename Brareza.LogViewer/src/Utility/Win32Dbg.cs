using System;
using System.Runtime.InteropServices;
using Brareza.LogViewer.DebugLog;

namespace Brareza.LogViewer.Utility
{
	/// <summary>advapi32 security descriptor calls of the debug output capture (Windows only).</summary>
	internal static class Win32Dbg
	{
		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool InitializeSecurityDescriptor(ref SecurityDescriptor sd, uint revision);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool SetSecurityDescriptorDacl(ref SecurityDescriptor sd, bool daclPresent, IntPtr dacl, bool daclDefaulted);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool SetKernelObjectSecurity(SafeHandle handle, uint securityInformation, ref SecurityDescriptor sd);
	}
}
