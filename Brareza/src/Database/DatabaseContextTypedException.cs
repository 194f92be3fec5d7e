using System;
using System.Runtime.Serialization;

namespace Brareza.Database
{
    /// <summary>
    /// Represents an exception that was caused by a specific type of database problem
    /// </summary>
    [Serializable]
    public class DatabaseContextTypedException : Exception
    {
        /// <summary>
        /// The type of exception
        /// </summary>
        public DatabaseExceptionType Type { get; protected set; }

        /// <summary>
        /// Initializes a new instance of DatabaseContextTypedException
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="type">The type of exception</param>
        public DatabaseContextTypedException(string message, DatabaseExceptionType type)
            : base(message)
        {
            // Type has a protected setter, so derived exceptions may still change it after
            // construction.
            this.Type = type;
        }
        
        /// <summary>
        /// Initializes a new instance of DatabaseContextTypedException
        /// </summary>
        /// <param name="message">The exception message</param>
        /// <param name="type">The type of exception</param>
        /// <param name="inner">The inner exception that caused this exception</param>
        public DatabaseContextTypedException(string message, DatabaseExceptionType type, Exception inner)
            : base(message, inner)
        {
            this.Type = type;
        }

        /// <summary>
        /// Deserializes a new instance of DatabaseContextTypedException from a serialized state
        /// </summary>
        /// <param name="info">The serialized info for this type</param>
        /// <param name="context">The serialization context</param>
        protected DatabaseContextTypedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Restores Type from the "det" entry written by GetObjectData, so a serialized
            // exception keeps its database problem type across boundaries.
            this.Type = (DatabaseExceptionType)info.GetValue("det", typeof (DatabaseExceptionType));
        }

        /// <summary>
        /// Serializes the exception
        /// </summary>
        /// <param name="info">The serialization info</param>
        /// <param name="context">The serialization context</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data goes in first so message, inner exception and stack trace survive
            // alongside the added Type value.
            base.GetObjectData(info, context);
            // Stored under the same "det" key the deserializing constructor reads; renaming either
            // key alone breaks round-tripping of Type.
            info.AddValue("det", this.Type);
        }

    }
}
