namespace Brareza.Profiling.CodeProfiling
{
	/// <summary>
	/// How a parameter filter compares a call's parameter value.
	/// </summary>
	public enum PerformanceCounterParameterDefinitionType
	{
		Exact,
		Prefix,
		Suffix
	}
}
