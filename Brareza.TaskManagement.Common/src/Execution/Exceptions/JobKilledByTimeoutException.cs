/*
 * Defines an exception type that adds no fields and carries only the base message and inner
 * exception.
 */
using System;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
	[Serializable]
	public class JobKilledByTimeoutException : Exception
	{
		public JobKilledByTimeoutException() { }

		public JobKilledByTimeoutException( string message, Exception inner )
			: base( message, inner ) { }
	}
}
