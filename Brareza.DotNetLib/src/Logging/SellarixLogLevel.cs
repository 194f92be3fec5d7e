using System;
using System.Xml.Serialization;

namespace Brareza.DotNetLib.Logging
{
    /// <summary>
    /// Initial design of the log information status.
    /// </summary>
    [Obsolete("This enum is obsoleted in 7.5 and will be removed in a future release. Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportVerbose. These methods don't require severity parameter.")]
    public enum SellarixLogLevel
    {
        /// <summary>
        /// Information notification.
        /// </summary>
        Info            = 1,

        /// <summary>
        /// Warning notification.
        /// </summary>
        Warning         = 2,

        /// <summary>
        /// Error notification.
        /// </summary>
        Error			= 4,

        /// <summary>
        /// Debug notification.
        /// </summary>
        Debug			= 8
    }
}
