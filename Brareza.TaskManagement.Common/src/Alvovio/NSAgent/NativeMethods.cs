using System;
using System.Runtime.InteropServices;

namespace Alvovio.NSAgent
{
	/// <summary>
	/// Win32 calls AgentStorage makes to load the agent's storage DLL and wipe buffers.
	/// </summary>
	internal static class NativeMethods
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern IntPtr LoadLibrary(string lpFileName);

		/// <summary>Looks an export up by ordinal.</summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern IntPtr GetProcAddress(IntPtr hModule, int ordinal);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		internal static extern bool FreeLibrary(IntPtr hModule);

		[DllImport("kernel32.dll")]
		internal static extern void RtlFillMemory(IntPtr destination, uint length, byte fill);
	}
}
