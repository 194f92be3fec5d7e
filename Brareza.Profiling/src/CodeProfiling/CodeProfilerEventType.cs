namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// Type code written before each <see cref="CodeProfilerData"/> record; zero marks a record with no body.
	/// </summary>
	public enum CodeProfilerEventType
	{
		StartProfilingEventData = 1,
		StopProfilingEventData = 2,
		ParameterUpdateEventData = 3
	}
}
