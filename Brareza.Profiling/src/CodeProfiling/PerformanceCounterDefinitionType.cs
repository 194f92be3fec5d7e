namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// What a code profiler performance counter measures.
	/// </summary>
	public enum PerformanceCounterDefinitionType
	{
		/// <summary>Calls made.</summary>
		Count,
		/// <summary>Calls made a second.</summary>
		Rate,
		/// <summary>Average duration of a call; counts ticks over a base of calls.</summary>
		AverageDuration
	}
}
