using System;

namespace Brareza.NS.TaskManagement
{
	/// <summary>
	/// Summary description for AsyncTaskState.
	/// </summary>
	[Flags, Serializable]
	public enum AsyncTaskState
	{
		/// <summary>
		/// There is no zero member, so a default value matches no state; the values are bits so
		/// several states can be queried at once.
		/// </summary>
		StartPending = 1,
		Running = 2,
		Stopped = 4,
		Completed = 8,
		Error = 16,
		Killed = 32
	}
}
