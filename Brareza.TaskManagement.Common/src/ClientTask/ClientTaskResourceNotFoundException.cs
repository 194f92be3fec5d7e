/*
 * Exception that records the GUID of a resource that could not be found, alongside an optional
 * message and inner exception. That GUID is placed at the front of the ToString output.
 */
using System;

namespace Brareza.TaskManagement.Common.ClientTask
{
    [Serializable]
    public class ClientTaskResourceNotFoundException : Exception
    {
        public Guid ResourceGuid => m_ResourceGuid;

        protected Guid m_ResourceGuid = Guid.Empty;

        public ClientTaskResourceNotFoundException(Guid NotFoundResourceGuid)
        {
            m_ResourceGuid = NotFoundResourceGuid;
        }

        public ClientTaskResourceNotFoundException(string NewMessage, Guid NotFoundResourceGuid)
            : base(NewMessage)
        {
            m_ResourceGuid = NotFoundResourceGuid;
        }

        public ClientTaskResourceNotFoundException(string NewMessage, Guid NotFoundResourceGuid, Exception InnerException)
            : base(NewMessage, InnerException)
        {
            m_ResourceGuid = NotFoundResourceGuid;
        }

        /// <summary>
        /// Provides a string representation of this exceptionthat contains the resource guid.
        /// Typically used for logging the exception.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For a resource GUID g, the output starts "ClientTaskResourceNotFound exception for g
            // -- ". The standard exception text with type, message and stack trace follows.
            return "ClientTaskResourceNotFound exception for " + m_ResourceGuid.ToString() + " -- " + base.ToString();
        }
    }
}
