using System;

namespace Brareza.TaskManagement.UI.Exceptions
{
    /// <summary>
    /// A job that cannot be edited, e.g. one whose tasks are missing; its message is shown to the user.
    /// </summary>
    [Serializable]
    public class InvalidJobException : UIValidationException
    {
        public InvalidJobException(string message)
            : base(message)
        {
        }
    }
}
