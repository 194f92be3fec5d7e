namespace Brareza.TaskManagement.Common.ClientTask
{
	/// <summary>
	/// Unit of a completion time; stored by name.
	/// </summary>
	public enum CompletionTimeType
	{
		Minutes,
		Hours
	}
}
