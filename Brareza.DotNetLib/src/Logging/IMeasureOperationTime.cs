using System;

namespace Brareza.DotNetLib.Logging
{
    /// <summary>
    /// Interface for performing measurements of operation time.
    /// </summary>
    public interface IMeasureOperationTime : IDisposable
    {
        /// <summary>
        /// True if operation is eligible to log - use it to avoid performance
        /// drops from writing to the log a lot of operations.
        /// </summary>
        bool IsLoggable { get; }

        /// <summary>
        /// Attach a message to a current operation that will be printed
        /// in the end of operation.
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Attaches name-value pair to the end of message
        /// to log additional run-time token
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        void AttachResult(string name, object value);

        /// <summary>
        /// Attaches extra parameters to the end of the message for completion.
        /// </summary>
        /// <param name="extra"></param>
        void AttachCompletionParameters(params object[] extra);

        /// <summary>
        /// Attaches arguments to the end of operation completion.
        /// </summary>
        /// <param name="extra"></param>
        void ReportCompletion(params object[] extra);
    }
}
