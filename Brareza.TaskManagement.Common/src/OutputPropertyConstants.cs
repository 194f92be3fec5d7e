namespace Brareza.TaskManagement.Common
{
    /// <summary>
    /// Names of standard task output properties; each starts with "@", which Evaluate keeps as part
    /// of the key while turning dots into underscores.
    /// </summary>
    public static class OutputPropertyConstants
    {
        /// <summary>
        /// Used for the name of output property for ReturnValue
        /// </summary>
        public static string ReturnValue { get { return "@ReturnValue"; } }

        /// <summary>
        /// Used for the name of output property for Success
        /// </summary>
        public static string Success { get { return "@Success"; } }

        /// <summary>
        /// Used for the name of output property for ExceptionType
        /// </summary>
        public static string ExceptionType { get { return "@ExceptionType"; } }

        /// <summary>
        /// Used for the name of output property for Exception
        /// </summary>
        public static string Exception { get { return "@Exception"; } }

        /// <summary>
        /// Used for the name of output property for RequiredPlatform
        /// </summary>
        public static string RequiredPlatform { get { return "@RequiredPlatform"; } }

        /// <summary>
        /// Used for the name of output property for CurrentPlatform
        /// </summary>
        public static string CurrentPlatform { get { return "@CurrentPlatform"; } }
    }
}
