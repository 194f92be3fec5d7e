namespace Brareza.TaskManagement.Common.ClientTask
{
	/// <summary>
	/// Run priority of a client task; stored by name.
	/// </summary>
	public enum ClientTaskPriority
	{
		Normal
	}
}
