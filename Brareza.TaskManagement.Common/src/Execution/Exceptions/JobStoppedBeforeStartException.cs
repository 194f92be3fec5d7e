/*
 * Declares an exception type with no extra state, so callers can tell it apart only by its type.
 */
using System;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
	[Serializable]
	public class JobStoppedBeforeStartException : Exception
	{
		public JobStoppedBeforeStartException() { }

		public JobStoppedBeforeStartException( string message, Exception inner )
			: base( message, inner ) { }
	}
}
