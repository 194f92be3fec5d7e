using System;
using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.Data;
using Brareza.TaskManagement.Common.Constants;

namespace Brareza.TaskManagement.UI.Exceptions
{
	public static class Extensions
	{
		/// <summary>
		///		Finds the first exception in the hierarchy that matches the type specified by the type parameter.
		/// </summary>
		public static T FindExceptionByType<T>(this Exception exception) where T: Exception
		{
			// Walks the InnerException chain from the outer exception inward and returns the first
			// one of type T (subtypes included), or null.
			while (exception != null)
			{
				if (exception is T)
				{
					return (T)exception;
				}

				exception = exception.InnerException;
			}

			return null;
		}
	}
}
