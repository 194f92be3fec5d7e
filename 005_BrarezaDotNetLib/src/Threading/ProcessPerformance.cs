using System.Diagnostics;
using System.Threading;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// This process's memory use, as of the last Update.
	/// </summary>
	internal static class ProcessPerformance
	{
		private static long _memoryUsed;

		public static long MemoryUsed
		{
			get { return Interlocked.Read(ref _memoryUsed); }
		}

		public static void Update()
		{
			using (Process process = Process.GetCurrentProcess())
			{
				Interlocked.Exchange(ref _memoryUsed, process.PrivateMemorySize64);
			}
		}
	}
}
