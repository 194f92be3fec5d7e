using System;
using System.Security.Permissions;

namespace Brareza.TaskManagement.Common.Execution.Exceptions
{
    /// <summary>
    /// defines ability to catch Job stopped on execution.
    /// </summary>
    [Serializable]
    public class JobStoppedException : Exception
    {
        #region public

        /// <summary>
        /// Without arguments, Message is the default base text and InnerException stays null.
        /// </summary>
        public JobStoppedException()
        {
        }

        /// <summary>
        /// Inner is kept as InnerException so callers can see why the job stopped.
        /// </summary>
        public JobStoppedException(string message, Exception inner) :
            base(message, inner)
        {
        }
    }
        #endregion

}
