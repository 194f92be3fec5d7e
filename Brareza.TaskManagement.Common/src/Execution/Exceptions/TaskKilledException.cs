/*
 * Declares an exception with no fields of its own and relies on Exception for the message and the
 * cause.
 */
using System;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
	[Serializable]
	public class TaskKilledException : Exception
	{
		public TaskKilledException() { }

		public TaskKilledException( string message, Exception inner )
			: base( message, inner ) { }
	}
}
