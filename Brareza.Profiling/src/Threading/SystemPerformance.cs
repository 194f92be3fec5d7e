using System;
using System.Runtime.InteropServices;

namespace Brareza.Profiling.Threading
{
	/// <summary>
	/// Machine memory and CPU load from kernel32 (Windows); elsewhere the values stay 0.
	/// </summary>
	public static class SystemPerformance
	{
		public static MemoryStatus Memory;
		private static long _lastIdle, _lastTotal;

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool GlobalMemoryStatusEx(ref MemoryStatus status);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool GetSystemTimes(out long idle, out long kernel, out long user);

		public static long TotalPhysicalMemory
		{
			get
			{
				if (Memory.totalPhys == 0)
					Update();
				return (long) Memory.totalPhys;
			}
		}

		/// <summary>The physical memory in use as of the last Update.</summary>
		public static long MemoryUsed
		{
			get { return (long) (Memory.totalPhys - Memory.availPhys); }
		}

		public static int Update()
		{
			long usage;
			TimeSpan total;
			return Update(out usage, out total);
		}

		/// <summary>
		/// Refreshes Memory; usage is the physical memory in use, total the busy CPU time, and the
		/// result the CPU load (percent) since the last call.
		/// </summary>
		public static int Update(out long usage, out TimeSpan total)
		{
			usage = 0;
			total = TimeSpan.Zero;
			try
			{
				var status = new MemoryStatus { length = (uint) Marshal.SizeOf(typeof(MemoryStatus)) };
				if (GlobalMemoryStatusEx(ref status))
				{
					Memory = status;
					usage = (long) (status.totalPhys - status.availPhys);
				}
				long idle, kernel, user;
				if (!GetSystemTimes(out idle, out kernel, out user))
					return 0;
				long all = kernel + user;
				total = TimeSpan.FromTicks(all - idle);
				long dAll = all - _lastTotal, dIdle = idle - _lastIdle;
				_lastTotal = all;
				_lastIdle = idle;
				return dAll > 0 ? (int) (100 * (dAll - dIdle) / dAll) : 0;
			}
			catch (Exception)
			{
				return 0;
			}
		}
	}
}
