using System.Runtime.InteropServices;

namespace Brareza.Profiling.Threading
{
	/// <summary>The Win32 MEMORYSTATUSEX layout; keep field order.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MemoryStatus
	{
		public uint length;
		public uint memoryLoad;
		public ulong totalPhys;
		public ulong availPhys;
		public ulong totalPageFile;
		public ulong availPageFile;
		public ulong totalVirtual;
		public ulong availVirtual;
		public ulong availExtendedVirtual;
	}
}
