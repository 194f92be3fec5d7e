using System;
using System.Runtime.Serialization;

namespace Brareza.SoftwareManagement.Tasks
{
    /// <summary>
    /// An exception indicating mutex was not acquired.
    /// </summary>
    /// <remarks>This exception is thrown if another instance of the task is in progress.</remarks>
    [Serializable()]
    public class TaskStoppedBeforeStartException : Exception
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskStoppedBeforeStartException"/> class.
        /// </summary>
        public TaskStoppedBeforeStartException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskStoppedBeforeStartException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public TaskStoppedBeforeStartException(string message)
            : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskStoppedBeforeStartException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public TaskStoppedBeforeStartException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskStoppedBeforeStartException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected TaskStoppedBeforeStartException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        #endregion

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        public override string Message
        {
            // Message ignores whatever text was passed to the constructors, so every instance
            // reports the same lock failure. The supplied text is still held and serialized by the
            // base class, but it is never returned here.
            get
            {
                // This is a fixed literal with no formatting or inner-exception detail, so the
                // wording is identical whichever constructor built the exception, including after
                // deserialization.
                return "Failed to acquire mutex. Other instance of this task is in progress.";
            }
        }
    }
}
