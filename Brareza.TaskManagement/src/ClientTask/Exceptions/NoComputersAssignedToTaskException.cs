/*
 * Defines an exception that also implements IUIValidationException and carries one settable
 * boolean, FilteredComputers.
 */
using System;
using Brareza.TaskManagement.UI.Exceptions;

namespace Brareza.TaskManagement.ClientTask.Exceptions
{
    public class NoComputersAssignedToTaskException : Exception, IUIValidationException
    {
        protected bool m_bFilteredComputers;

        public bool FilteredComputers
        {
            get
            {
                return m_bFilteredComputers;
            }
            set
            {
                m_bFilteredComputers = value;
            }
        }

        /// <summary>
        /// Leaves FilteredComputers false and uses the base Exception's default message.
        /// </summary>
        public NoComputersAssignedToTaskException()
        {}

        /// <summary>
        /// Passes the message to Exception and stores the caller's flag.
        /// </summary>
        public NoComputersAssignedToTaskException(string message, bool bFilteredComputers) : base(message)
        {
            m_bFilteredComputers = bFilteredComputers;
        }
    }
}
