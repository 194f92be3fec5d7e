/*
 * Exception that records which task instance GUID could not be found, together with the usual
 * message and inner exception. The type is marked obsolete in favour of the same-named exception
 * in the common execution namespace.
 */
using System;

namespace Brareza.TaskManagement.Exceptions
{
#pragma warning disable 1591
	
	[Obsolete("Please use same exeption from Brareza.TaskManagement.Common.Execution.Exceptions - TaskInstanceNotFoundException")]
	public class TaskInstanceNotFoundException : Exception, Common.Execution.Exceptions.ITaskInstanceNotFoundException
	{
		// ==================================================================================
		// Members:
		// ==================================================================================
		protected Common.TaskInstanceGuid m_NotFoundTaskInstanceGuid = Common.TaskInstanceGuid.EmptyInstance;

		/// <summary>
		/// Returns TaskInstanceGuid.EmptyInstance when the exception was built with the
		/// parameterless constructor.
		/// </summary>
		public Common.TaskInstanceGuid NotFoundTaskInstanceGuid
		{
			get
			{
				return m_NotFoundTaskInstanceGuid;
			}
		}


		public TaskInstanceNotFoundException () 
			: base()
		{
		}

		/// <summary>
		/// The message stays the base Exception default here; only the missing GUID is recorded.
		/// </summary>
		public TaskInstanceNotFoundException (Common.TaskInstanceGuid notFoundTaskInstanceGuid) 
			: base()
		{
			m_NotFoundTaskInstanceGuid = notFoundTaskInstanceGuid;
		}

		public TaskInstanceNotFoundException (string message, Common.TaskInstanceGuid notFoundTaskInstanceGuid) 
			: base(message)
		{
			m_NotFoundTaskInstanceGuid = notFoundTaskInstanceGuid;
		}

        /// <summary>
        /// Passes the message and inner exception to Exception, then records the GUID.
        /// </summary>
        public TaskInstanceNotFoundException(string message, Common.TaskInstanceGuid notFoundTaskInstanceGuid, Exception innerException) 
			: base(message, innerException)
		{
			m_NotFoundTaskInstanceGuid = notFoundTaskInstanceGuid;
		}
	}	// end of	TaskInstanceNotFoundException

#pragma warning restore 1591
}	// end of	Brareza.TaskManagement.Exceptions
