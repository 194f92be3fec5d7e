/*
 * Defines an exception type with no added state, whose two constructors pass straight through to
 * Exception.
 */
using System;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
	[Serializable]
	public class TaskStoppedBeforeStartException : Exception
	{
		public TaskStoppedBeforeStartException() { }

		public TaskStoppedBeforeStartException( string message, Exception inner )
			: base( message, inner ) { }
	}
}
