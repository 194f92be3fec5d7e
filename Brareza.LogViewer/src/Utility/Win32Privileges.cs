using System;
using System.Runtime.InteropServices;

namespace Brareza.LogViewer.Utility
{
	/// <summary>advapi32 token privilege calls (Windows only).</summary>
	internal static class Win32Privileges
	{
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct TokPriv1Luid
		{
			public int Count;
			public long Luid;
			public int Attr;
		}

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool LookupPrivilegeValue(string host, string name, ref long luid);

		[DllImport("advapi32.dll", SetLastError = true)]
		public static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TokPriv1Luid newState, int length, IntPtr previous, IntPtr returnLength);
	}
}
