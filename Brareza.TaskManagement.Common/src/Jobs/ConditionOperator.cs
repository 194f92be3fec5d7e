namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// Comparison of a condition line; stored by name.
	/// </summary>
	public enum ConditionOperator
	{
		Equals,
		NotEqual,
		Contains,
		NotContain,
		GreaterThan,
		SmallerThan
	}
}
