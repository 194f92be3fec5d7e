namespace Brareza.TaskManagement.Common.ClientTask
{
	/// <summary>
	/// Whether the required completion count is a percentage of the targets or a number of computers;
	/// stored by name, in either spelling.
	/// </summary>
	public enum CompletionNumberType
	{
		Percent,
		Number,
		percent = Percent,
		computers = Number
	}
}
