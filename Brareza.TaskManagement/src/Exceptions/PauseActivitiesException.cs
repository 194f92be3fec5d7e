/*
 * Plain exception with an optional message that adds no data or behavior of its own.
 */
using System;

namespace Brareza.TaskManagement.Exceptions
{
	public class PauseActivitiesException : Exception
	{
		public PauseActivitiesException() : base()
		{
		}

		public PauseActivitiesException(string message) : base(message)
		{
		}
	}
}
