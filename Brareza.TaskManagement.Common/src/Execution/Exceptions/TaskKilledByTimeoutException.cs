/*
 * Defines an exception type with no state of its own; a custom message can only be given together
 * with an inner exception.
 */
using System;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
	[Serializable]
	public class TaskKilledByTimeoutException : Exception
	{
		public TaskKilledByTimeoutException() { }

		public TaskKilledByTimeoutException( string message, Exception inner )
			: base( message, inner ) { }
	}
}
