using System;
using System.Diagnostics;

namespace Brareza.Profiling.Threading
{
	/// <summary>This process's memory and CPU load.</summary>
	public static class ProcessPerformance
	{
		private static TimeSpan _lastCpu;
		private static DateTime _lastTime = DateTime.UtcNow;

		/// <summary>The working set as of the last Update.</summary>
		public static long MemoryUsed;

		public static int Update()
		{
			long usage;
			TimeSpan total;
			return Update(out usage, out total);
		}

		/// <summary>
		/// usage is the working set, total the processor time used; the result is the CPU load
		/// (percent of all processors) since the last call.
		/// </summary>
		public static int Update(out long usage, out TimeSpan total)
		{
			using (var p = Process.GetCurrentProcess())
			{
				MemoryUsed = usage = p.WorkingSet64;
				total = p.TotalProcessorTime;
			}
			DateTime now = DateTime.UtcNow;
			double wall = (now - _lastTime).TotalMilliseconds * Environment.ProcessorCount;
			double cpu = (total - _lastCpu).TotalMilliseconds;
			_lastTime = now;
			_lastCpu = total;
			return wall > 0 ? (int) Math.Min(100, Math.Max(0, 100 * cpu / wall)) : 0;
		}
	}
}
