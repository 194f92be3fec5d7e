using System.Threading;
using Microsoft.VisualBasic.Devices;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// The machine's physical memory in use, as of the last Update.
	/// </summary>
	internal static class SystemPerformance
	{
		private static long _memoryUsed;

		public static long MemoryUsed
		{
			get { return Interlocked.Read(ref _memoryUsed); }
		}

		public static void Update()
		{
			var info = new ComputerInfo();
			Interlocked.Exchange(ref _memoryUsed, (long)(info.TotalPhysicalMemory - info.AvailablePhysicalMemory));
		}
	}
}
