/*
 * Parameterless exception recognised only by its type; it carries no message.
 */
using System;

namespace Brareza.TaskManagement.UI.Exceptions
{
	public class SessionTimeoutException : ApplicationException
	{
		public SessionTimeoutException()
		{
		}
	}
}
