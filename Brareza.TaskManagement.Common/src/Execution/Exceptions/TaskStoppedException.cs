/*
 * Declares an exception with no fields; the parameterless constructor leaves the message at
 * Exception's default text.
 */
using System;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
	[Serializable]
	public class TaskStoppedException : Exception
	{
		public TaskStoppedException() { }

		public TaskStoppedException( string message, Exception inner )
			: base( message, inner ) { }
	}
}
