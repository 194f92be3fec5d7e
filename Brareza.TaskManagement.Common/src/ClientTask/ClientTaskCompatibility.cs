namespace Brareza.TaskManagement.Common.ClientTask
{
	/// <summary>
	/// Which other client tasks may run beside a task; stored by name. The old "exclusive" flag maps
	/// false to 0 and true to 1, so AnyTask and Exclusive keep those values.
	/// </summary>
	public enum ClientTaskCompatibility
	{
		AnyTask = 0,
		Exclusive = 1,
		All,
		Background,
		SingleUser,
		AnyClientVersion,
		None,
		Unknown
	}
}
