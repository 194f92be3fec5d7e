using System;

namespace Brareza.TaskManagement.Common {
	static class TaskManagementExceptionExtensions {
		/// <summary>
		/// Walks the InnerException chain from the outermost exception and returns the first fatal
		/// one, or null if none.
		/// </summary>
		public static Exception FirstFatalTaskManagementException( this Exception e ) {
			var ex = e;

			while ( ex != null ) {
				if ( ex is IFatalTaskManagementException ) {
					return ex;
				}

				ex = ex.InnerException;
			}

			return null;
		}

		/// <summary>
		/// Throws on a null ex only if the extension is called on null directly; otherwise false
		/// when no fatal exception is in the chain.
		/// </summary>
		public static bool IsFatalTaskManagementException( this Exception ex ) {
			return null != ex.FirstFatalTaskManagementException();
		}
	}
}
