using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.Scoping
{
    /// <summary>
    /// Represents an error that happens when an invalid scope is passed in.
    /// </summary>
    [Serializable]
    public class InvalidScopeException : BrireRenException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidScopeException"/> class.
        /// </summary>
        public InvalidScopeException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidScopeException"/> class with an error message 
        /// string.
        /// </summary>
        /// <param name="message">The error message.</param>
        public InvalidScopeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidScopeException"/> class with an error message 
        /// and inner exception.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="inner">The error that is the cause of the current exception.</param>
        public InvalidScopeException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidScopeException"/> class.
        /// </summary>
        /// <param name="info">the serialized object data about the exception being thrown.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        public InvalidScopeException(SerializationInfo info,  StreamingContext context)
            : base(info, context)
        {
        }
    }
}
