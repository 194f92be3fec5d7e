namespace Brareza.TaskManagement.Common.ClientTask
{
	/// <summary>
	/// Whether the required completion count is a percentage of the targets or a number of computers;
	/// stored by name.
	/// </summary>
	public enum CompletionNumberType
	{
		Percent,
		Number
	}
}
