/*
 * Extension predicates that classify exceptions for task management. They walk down the
 * InnerException chain to find the first fatal one, and they type-check for stopped-task and
 * not-found exceptions.
 */
using System;
using Brareza.TaskManagement.Common.Execution.Exceptions;

namespace Brareza.TaskManagement.Common {
	static class TaskManagementExceptionExtensions {
		public static Exception FirstFatalTaskManagementException( this Exception e ) {
			var ex = e;

			// The outer exception is checked first, then each inner one in turn; a null input, or
			// a chain with no fatal exception, returns null.
			while ( ex != null ) {
				if ( ex is IFatalTaskManagementException ) {
					return ex;
				}

				ex = ex.InnerException;
			}

			return null;
		}

		public static bool IsFatalTaskManagementException( this Exception ex ) {
			return null != ex.FirstFatalTaskManagementException();
		}

		/// <summary>
		/// True for the exceptions a stopped task or job ends with.
		/// </summary>
		public static bool IsTaskStoppedException( this Exception ex ) {
			return ex is TaskStoppedException || ex is JobStoppedException
				|| ex is TaskStoppedBeforeStartException || ex is JobStoppedBeforeStartException;
		}

		public static bool IsTaskInstanceNotFound( this Exception ex ) {
			return ex is ITaskInstanceNotFoundException;
		}
	}
}
