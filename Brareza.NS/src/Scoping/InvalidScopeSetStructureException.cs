using System;
using System.Runtime.Serialization;

using Brareza.NS.Exceptions;

namespace Brareza.NS.Scoping
{
    /// <summary>
    /// Represents an error that happens when the scopeset structure is of construction type.
    /// </summary>
    [Serializable]
    public class InvalidScopeSetStructureException : BrireRenException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidScopeSetStructureException"/> class.
        /// </summary>
        public InvalidScopeSetStructureException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidScopeSetStructureException"/> class with an error 
        /// message string.
        /// </summary>
        /// <param name="message">The error message.</param>
        public InvalidScopeSetStructureException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidScopeSetStructureException"/> class with an error message 
        /// and inner exception.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="inner">The error that is the cause of the current exception.</param>
        public InvalidScopeSetStructureException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidScopeSetStructureException"/> class.
        /// </summary>
        /// <param name="info">the serialized object data about the exception being thrown.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        public InvalidScopeSetStructureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
