using System;

namespace Brareza.Database
{
    /// <summary>
    /// A database operation that failed on every retry; the inner exception is the last failure.
    /// </summary>
    [Serializable]
    public class DatabaseContextRetryFailureException : Exception
    {
        public DatabaseContextRetryFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
