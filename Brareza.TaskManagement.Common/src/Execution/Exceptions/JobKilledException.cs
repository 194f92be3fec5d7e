using System;
using System.Security.Permissions;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
    /// <summary>
    /// defines ability to catch Job killed on execution.
    /// </summary>
    [Serializable]
    public class JobKilledException : Exception
    {
        #region public

        /// <summary>
        /// Message falls back to the default text of the base Exception.
        /// </summary>
        public JobKilledException()
        {

        }

        /// <summary>
        /// Inner becomes InnerException, keeping the cause of the kill; it may be null.
        /// </summary>
        public JobKilledException(string message,
            Exception inner) :
            base(message, inner)
        {
        }
    }

        #endregion

}
