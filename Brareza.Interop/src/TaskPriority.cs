namespace Brareza.Interop
{
	/// <summary>
	/// Priority classes a scheduled task runs with.
	/// </summary>
	public enum TaskPriority
	{
		Normal = 0x20,
		Idle = 0x40,
		High = 0x80,
		Realtime = 0x100
	}
}
