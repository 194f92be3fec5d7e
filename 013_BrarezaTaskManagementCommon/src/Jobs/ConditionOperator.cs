namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// Comparison of a condition line; stored by name. The second names of a pair stand for the same
	/// operators.
	/// </summary>
	public enum ConditionOperator
	{
		Equals,
		NotEqual,
		Contains,
		NotContain,
		GreaterThan,
		SmallerThan,
		Equal = Equals,
		DoesNotEqual = NotEqual,
		NotContains = NotContain,
		DoesNotContain = NotContain,
		LessThan = SmallerThan
	}
}
