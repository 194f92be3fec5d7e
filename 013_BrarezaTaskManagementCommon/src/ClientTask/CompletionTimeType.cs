namespace Brareza.TaskManagement.Common.ClientTask
{
	/// <summary>
	/// Unit of a completion time; stored by name, in either spelling.
	/// </summary>
	public enum CompletionTimeType
	{
		Minutes,
		Hours,
		minute = Minutes,
		hour = Hours
	}
}
