using System;

namespace Brareza.Profiling
{
	/// <summary>
	/// Names the counter a <see cref="ProfilerPerformanceCounterModule"/> registered or unregistered.
	/// </summary>
	internal class ProfilerPerformanceCounterEventArgs : EventArgs
	{
		private ProfilerPerformanceCounter counter;

		public ProfilerPerformanceCounterEventArgs ( ProfilerPerformanceCounter counter )
		{
			this.counter = counter;
		}

		public ProfilerPerformanceCounter Counter
		{
			get { return counter; }
		}
	}
}
