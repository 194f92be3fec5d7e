namespace Brareza.Profiling
{
	/// <summary>
	/// Handles the counter events of a <see cref="ProfilerPerformanceCounterModule"/>.
	/// </summary>
	internal delegate void ProfilerPerformanceCounterEventHandler ( object sender, ProfilerPerformanceCounterEventArgs e );
}
