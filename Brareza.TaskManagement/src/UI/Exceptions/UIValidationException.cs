using System;

namespace Brareza.TaskManagement.UI.Exceptions
{
    /// <summary>
    ///  Exception that is thrown when its Message property should be displayed in the UI client.
    /// </summary>
    [Serializable]
    public class UIValidationException : Exception, IUIValidationException
    {
        /// <summary>
        ///  Initializes a new instance of the <see cref="UIValidationException"/> class.
        /// </summary>
        public UIValidationException()
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="UIValidationException"/> class with a specified message.
        /// </summary>
        public UIValidationException(string message)
            : base(message)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="UIValidationException"/> class with a specified message
        ///  and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        public UIValidationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
