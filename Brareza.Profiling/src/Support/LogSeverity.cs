namespace Brareza.Profiling.Support
{
	/// <summary>
	/// Severity of a profiler log message; the two Profiler values are gated by registry flags.
	/// </summary>
	public enum LogSeverity
	{
		Error,
		Warning,
		Information,
		Trace,
		Profile,
		ProfilerEnhanced,
		ProfilerTiming
	}
}
