namespace Brareza.NS.Targeting
{
	/// <summary>
	/// How a filter's results are combined with the results of the other filters.
	/// </summary>
	public enum ResourceTargetOperation
	{
		/// <summary>
		/// Union is 0, so a filter with no operation set is added to the result.
		/// </summary>
		Union = 0,
		Intersect = 1,
		Except = 2
	}
}
