using System;

namespace Brareza.Database
{
    /// <summary>
    /// Contains arguments for the DeadRetryHandler call.
    /// </summary>
    public class DeadlockRetryArgs
    {
        private int retryCount;
        private Exception exception;

        /// <summary>
        /// DeadlockRetryArgs constructor.
        /// </summary>
        /// <param name="retryCount">The number of attempts that this method has been called.</param>
        /// <param name="ex">The exception that caused the deadlock.</param>
        public DeadlockRetryArgs(int retryCount, Exception ex)
        {
            // The count is stored exactly as the caller passes it. Nothing here fixes whether it
            // starts at zero or one, or whether it may be negative.
            this.retryCount = retryCount;
            exception = ex;
        }

        /// <summary>
        /// The retry attempt count.
        /// </summary>
        public int RetryCount
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return retryCount;}
        }

        /// <summary>
        /// The exception that caused the deadlock.
        /// </summary>
        public Exception Exception
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return exception;}
        }

    }

}
