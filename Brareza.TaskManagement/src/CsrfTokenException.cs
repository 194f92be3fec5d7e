using System;

namespace Brareza.TaskManagement
{
    /// <summary>
    /// A request whose CSRF token is missing or does not match.
    /// </summary>
    [Serializable]
    public class CsrfTokenException : Exception
    {
        public CsrfTokenException(string message)
            : base(message)
        {
        }
    }
}
