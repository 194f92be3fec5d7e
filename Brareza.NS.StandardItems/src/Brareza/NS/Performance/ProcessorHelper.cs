using System;
using System.Diagnostics;
using System.Threading;

namespace Brareza.NS.Performance
{
	// Lets long installation loops give way while the machine's processors are busy.
	public static class ProcessorHelper
	{
		private const float BusyPercent = 90f;
		private const int PauseMilliseconds = 100;
		private const int MaxPauses = 50;

		private static readonly Lazy<PerformanceCounter> s_processorTime = new Lazy<PerformanceCounter>(() =>
		{
			var counter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
			counter.NextValue();
			return counter;
		});

		// Sleeps in short pauses while total processor use stays above the busy mark, for at most a few seconds.
		public static void SuspendThreadOnProcessorActivity()
		{
			for (int pause = 0; pause < MaxPauses && s_processorTime.Value.NextValue() > BusyPercent; pause++)
				Thread.Sleep(PauseMilliseconds);
		}
	}
}
