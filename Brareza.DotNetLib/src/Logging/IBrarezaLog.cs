using System;

namespace Brareza.DotNetLib.Logging
{
    /// <summary>
    /// This interface must be implemented in the log component. After that ervery process 
    /// that has to be logged being provided with the log component needs to implement the 
    /// <see cref="IBrarezaLog"/> interface.
    /// </summary>
    public interface IBrarezaLog
    {
        #region Obsolete members

        /// <summary>
        /// The method requires its implementor to log a string <paramref name="message"/> with a specfied 
        /// <paramref name="level"/>.
        /// </summary>
        /// <param name="level">Level to log the message in.</param>
        /// <param name="message">The message to log.</param>
        [Obsolete("Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportProfile.")]
        void Log(SellarixLogLevel level, string message);

        /// <summary>
        /// The method requires its implementor to log a string <paramref name="message"/> with a specfied 
        /// <paramref name="level"/> and the specified <paramref name="source"/>.
        /// </summary>
        /// <param name="level">Level to log the message in.</param>
        /// <param name="source">The source of the logging.</param>
        /// <param name="message">The message to log.</param>
        [Obsolete("Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportProfile.")]
        void Log(SellarixLogLevel level, string source, string message);

        /// <summary>
        /// The method requires its implementor to log a string <paramref name="message"/> with a specfied 
        /// and the specified <paramref name="severity"/> in module <paramref name="moduleName"/>.
        /// </summary>
        /// <param name="severity">Level to log the message in.</param>
        /// <param name="moduleName">Name of the module to log in. With this version of logging, different modules may have
        /// different logging levels.</param>
        /// <param name="source">The source of the logging.</param>
        /// <param name="message">The message to log.</param>
        [Obsolete("Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportProfile.")]
        void Log(SellarixLogLevel severity, string moduleName, string source, string message);

        /// <summary>
        /// The method checks if the specified severity is compliant with the logging configuration.
        /// </summary>
        /// <param name="severity">Severity to check. Use constants from EventLevels class.</param>
        /// <returns>True if the event is to be logged, false otherwise. The caller may decide to log message or don't log at all
        /// to improve the performance.</returns>
        bool IsSeverityCompliance(int severity);

        /// <summary>
        /// The method requires its implementor to translate a <see cref="SellarixLogLevel"/> value into an 
        /// integer number. Later this number is passed to the <see cref="Log"/> method.
        /// </summary>
        /// <param name="level">The log level indicator to use.</param>
        /// <returns>The integer log level.</returns>
        [Obsolete("Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportProfile.")]
        int TranslateLogLevel(SellarixLogLevel level);
        #endregion

        #region New report messages

        /// <summary>
        /// Reports handled exception in module moduleName.
        /// </summary>
        /// <param name="moduleName">Component to report from. Use string.Empty to report from the main module.</param>
        /// <param name="source">Name of the source method.</param>
        /// <param name="handledException">Exception</param>
        /// <param name="message">Message.</param>
        /// <param name="arguments"></param>
        void ReportException(string moduleName, string source, Exception handledException, string message, params object[] arguments);

        /// <summary>
        /// Reports handled exception in module moduleName.
        /// </summary>
        /// <param name="moduleName">Component to report from. Use string.Empty to report from the main module.</param>
        /// <param name="source">Name of the source method.</param>
        /// <param name="message">Message.</param>
        /// <param name="arguments"></param>
        void ReportError(string moduleName, string source, string message, params object[] arguments);

        /// <summary>
        /// Reports warning.
        /// </summary>
        /// <param name="moduleName">Component to report from. Use string.Empty to report from the main module.</param>
        /// <param name="source">Name of the source method.</param>
        /// <param name="message">The message.</param>
        /// <param name="arguments"></param>
        void ReportWarning(string moduleName, string source, string message, params object[] arguments);

        /// <summary>
        /// Reports information.
        /// </summary>
        /// <param name="moduleName">Component to report from. Use string.Empty to report from the main module.</param>
        /// <param name="source">Name of the source method.</param>
        /// <param name="message">The message.</param>
        /// <param name="arguments"></param>
        void ReportInformational(string moduleName, string source, string message, params object[] arguments);

        /// <summary>
        /// Reports trace.
        /// </summary>
        /// <param name="moduleName">Component to report from. Use string.Empty to report from the main module.</param>
        /// <param name="source">Name of the source method.</param>
        /// <param name="message">The message.</param>
        /// <param name="arguments"></param>
        void ReportTrace(string moduleName, string source, string message, params object[] arguments);

        /// <summary>
        /// Reports verbose debug information.
        /// </summary>
        /// <param name="moduleName">Component to report from. Use string.Empty to report from the main module.</param>
        /// <param name="source">Name of the source method.</param>
        /// <param name="message">The message.</param>
        /// <param name="arguments"></param>
        void ReportProfile(string moduleName, string source, string message, params object[] arguments);

        #endregion

        /// <summary>
        /// Overridden method for exception reporting with control of severity.
        /// </summary>
        /// <param name="severity">Severity of the event - use EventLevels constants. This method is used
        /// for throttling of some messages in particular cases: use when appropriate.</param>
        /// <param name="moduleName">Module name used for control of log level.</param>
        /// <param name="source">Source of the message.</param>
        /// <param name="handledException">Exception to report. Pass current exception
        /// from the catch block you are in.</param>
        /// <param name="message">Message, describing the situation.</param>
        /// <param name="arguments">Arguments for the string formatter. Can be null.</param>
        void ReportException(int severity, string moduleName, string source, Exception handledException, string message, params object[] arguments);
    }
}
