namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Scope in which a parameter applies
	/// </summary>
	public enum ParameterScope
	{
		/// <summary>
		/// Local parameter (specific to this query/summary only)
		/// </summary>
		Local = 0,
		/// <summary>
		/// Global parameter (apply to all queries/summaries)
		/// </summary>
		Global = 1
	}
}
