using System;

namespace Brareza.TaskManagement.UI.Exceptions
{
    /// <summary>
    ///  Exception that is thrown to notify the user about invalid input.
    /// </summary>
    public class ParameterValidationException : UIValidationException
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="ParameterValidationException"/> class.
        /// </summary>
        public ParameterValidationException()
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="ParameterValidationException"/> class with a specified message.
        /// </summary>
        public ParameterValidationException(string message)
            : base(message)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="ParameterValidationException"/> class with a specified message
        ///  and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        public ParameterValidationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
