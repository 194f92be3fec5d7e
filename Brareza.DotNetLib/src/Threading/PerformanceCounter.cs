using System.Diagnostics;

namespace Brareza.DotNetLib.Threading
{
	/// <summary>
	/// High-resolution time stamps from the system's performance counter.
	/// </summary>
	public class PerformanceCounter
	{
		public static long GetTicks()
		{
			return Stopwatch.GetTimestamp();
		}

		public static long GetMilliseconds()
		{
			return Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;
		}
	}
}
