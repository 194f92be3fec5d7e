namespace Brareza.TaskManagement.Common.Jobs
{
	/// <summary>
	/// How a condition line joins the lines before it; stored by name.
	/// </summary>
	public enum ConditionLineType
	{
		None,
		First,
		And,
		Or,
		Output
	}
}
