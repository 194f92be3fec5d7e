using System;
using System.Runtime.Serialization;

namespace Brareza.Database
{
    /// <summary>
    /// Raised when a database context has no open connection.
    /// </summary>
    [Serializable]
    public class DeadDatabaseContextException : InvalidDatabaseContextException, IDeadDatabaseContextException
    {
        public DeadDatabaseContextException(string message)
            : base(message)
        {
        }

        protected DeadDatabaseContextException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
