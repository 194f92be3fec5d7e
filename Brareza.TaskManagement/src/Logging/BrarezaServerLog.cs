using System;

using Brareza.DotNetLib.Logging;
using Brareza.NS.Logging;

namespace Brareza.TaskManagement.Logging
{
	/// <summary>
	/// Implements BrarezaLogInterface for the server and the database.
	/// </summary>
	public class BrarezaServerLog : MarshalByRefObject, IBrarezaLog
	{
		#region BrarezaLogInterface Members

        /// <summary>
        /// Reports the specified exception in the log, showing the exception message and any exception detail
        /// and inner exceptions.
        /// The severity is set to ERROR.
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="source">The name of the method where the error occurred.</param>
        /// <param name="handledException">The exception to log.</param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        public void ReportException(string moduleName, string source, System.Exception handledException, string message, params object[] arguments)
        {
            ReportException(Brareza.NS.Logging.EventLog.SEVERITY_ERROR, moduleName, source, handledException, message, arguments);
        }
        
		/// <summary>
        /// Reports the specified exception in the log, showing the exception message and any exception detail
        /// and inner exceptions.
        /// </summary>
        /// <param name="severity">The severity to report this exception.  See <see cref="Brareza.NS.Logging.EventLog.SEVERITY_*"/> for possible values.</param>
        /// <param name="moduleName"></param>
        /// <param name="source">The name of the method where the error occurred.</param>
        /// <param name="handledException">The exception to log.</param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
		public void ReportException(int severity, string moduleName, string source, System.Exception handledException, string message, params object[] arguments)
		{
			// Formatting is applied only when arguments are given, so a message with literal
			// braces and no arguments is passed through untouched. A null arguments array would
			// throw here. The module name is never used in any of these methods.
			string msg = (0 < arguments.Length) ? Brareza.DotNetLib.Logging.SellarixLog.FormatMessage(message, arguments) : message;
            Brareza.NS.Logging.EventLog.ReportException(severity, msg, source, handledException);
		}

        /// <summary>
        /// Reports an error message.
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        public void ReportError(string moduleName, string source, string message, params object[] arguments)
        {
            string msg = (0 < arguments.Length) ? Brareza.DotNetLib.Logging.SellarixLog.FormatMessage(message, arguments) : message;
            Brareza.NS.Logging.EventLog.ReportEvent(Brareza.NS.Logging.EventLog.SEVERITY_ERROR, source, msg);
        }

        /// <summary>
        /// Logs a warning message.
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        public void ReportWarning(string moduleName, string source, string message, params object[] arguments)
        {
            string msg = (0 < arguments.Length) ? Brareza.DotNetLib.Logging.SellarixLog.FormatMessage(message, arguments) : message;
            Brareza.NS.Logging.EventLog.ReportEvent(Brareza.NS.Logging.EventLog.SEVERITY_WARNING, source, msg);
        }

        /// <summary>
        /// Logs an informational message.
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        public void ReportInformational(string moduleName, string source, string message, params object[] arguments)
        {
            // Informational, trace and profile messages check the enabled level before formatting,
            // which avoids formatting cost when the level is off. Error and warning are always
            // sent.
            if (Brareza.NS.Logging.EventLog.IsInformation)
            {
                string msg = (0 < arguments.Length) ? Brareza.DotNetLib.Logging.SellarixLog.FormatMessage(message, arguments) : message;
                Brareza.NS.Logging.EventLog.ReportEvent(Brareza.NS.Logging.EventLog.SEVERITY_INFORMATION, source, msg);
            }
        }

        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        public void ReportTrace(string moduleName, string source, string message, params object[] arguments)
        {
            if (Brareza.NS.Logging.EventLog.IsTrace)
            {
                string msg = (0 < arguments.Length) ? Brareza.DotNetLib.Logging.SellarixLog.FormatMessage(message, arguments) : message;
                Brareza.NS.Logging.EventLog.ReportEvent(Brareza.NS.Logging.EventLog.SEVERITY_TRACE, source, msg);
            }
        }

        /// <summary>
        /// Logs a profile message.
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="source"></param>
        /// <param name="message"></param>
        /// <param name="arguments"></param>
        public void ReportProfile(string moduleName, string source, string message, params object[] arguments)
        {
            if (Brareza.NS.Logging.EventLog.IsProfile)
            {
                string msg = (0 < arguments.Length) ? Brareza.DotNetLib.Logging.SellarixLog.FormatMessage(message, arguments) : message;
                Brareza.NS.Logging.EventLog.ReportEvent(Brareza.NS.Logging.EventLog.SEVERITY_PROFILE, source, msg);
            }
        }

        /// <summary>
        /// THIS METHOD IS OBSOLETE.
		/// This method logs a message to the log provider.  The severity determines
		/// at which level the log message will be logged.  If this method
		/// is called to log a message at a level above which the system is configured,
		/// the message is not logged.
        /// 
        /// <example>
        /// If log level is set to Info (4), then a method call to this method with level Debug (8) would
        /// not be logged.  However, a call to this method with Error (1) level, would be logged because
        /// that log level has a lower value than the one configured.
        /// </example>
        /// This method is obsolete and will be removed in a future release. Use 
        /// ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportVerbose instead. 
		/// </summary>
		[Obsolete("This method is obsolete and will be removed in a future release. Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportVerbose instead.")]
		void IBrarezaLog.Log(SellarixLogLevel severity, string message)
		{
			// Only here is the level checked before logging. The caller's method name is used as
			// the source.
			if (IsSeverityCompliance(TranslateLogLevel(severity)))
			{
				Log(severity, SellarixLog.MethodName(SellarixLog.GetCallerMethod(typeof(BrarezaServerLog))), message);
			}
		}
		
        /// <summary>
        /// THIS METHOD IS OBSOLETE.
        /// This method logs a message to the log provider.  The severity determines
        /// at which level the log message will be logged.  If this method
        /// is called to log a message at a level above which the system is configured,
        /// the message is not logged.
        /// 
        /// <example>
        /// If log level is set to Information (4) then a method call to this method with level Debug (8) would
        /// not be logged.  However, a call to this method with Error (1) level, would be logged because
        /// that log level has a lower value than the one configured.
        /// </example>
        /// This method is obsolete and will be removed in a future release. Use 
        /// ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportVerbose instead. 
        /// </summary>
        /// <param name="severity"></param>
		/// <param name="source">The name of the method that logs the message.</param>
		/// <param name="message"></param>
		[Obsolete("This method is obsolete and will be removed in a future release. Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportVerbose instead.")]
		public void Log(SellarixLogLevel severity, string source, string message)
		{
			// Logs with no level check. Filtering, if any, is left to the event log.
			EventLog.ReportEvent(TranslateLogLevel(severity), source, message);
		}
		
		[Obsolete("This method is obsolete and will be removed in a future release. Use ReportException, ReportError, ReportWarning, ReportInformational, ReportTrace, ReportVerbose instead.")]
		public void Log(SellarixLogLevel severity, string moduleName, string source, string message)
		{
			EventLog.ReportEvent(TranslateLogLevel(severity), source, message);
		}

        /// <summary>
        /// Obsolete.  Exists since we used to have an issue determining what default log level the server
        /// should be in when the packaged tasks are loaded.  However, this is now done through the server 
        /// config file.
        /// </summary>
        /// <param name="dummy"></param>
		[Obsolete("This method is not used anymore in version 7.5, but was present in 7.1 SP2. Do not use it anymore")]
		public void Initialize(string dummy)
		{
		}
		
        /// <summary>
        /// Obsolete.
        /// </summary>
		[Obsolete("This method is not used anymore in version 7.5, but was present in 7.1 SP2. Do not use it anymore")]
		public void Stop()
		{
		}
		
        /// <summary>
        /// Determines if the severity level is above which the system is configured to.
        /// For example, if the system is configured to ERROR, then
        /// passing 4 means INFO, which is above ERROR, which means it is not
        /// compliant.
        /// </summary>
        /// <param name="severity">A value from EventLog.SEVERITY_*.</param>
        /// <returns></returns>
		public bool IsSeverityCompliance(int severity)
		{
			// Delegates entirely to the event log's configured level.
			return EventLog.IsLoggableSeverity(severity);
		}

        /// <summary>
        /// Convert from SellarixLogLevel to EventLog.SEVERITY_*.
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
		public int TranslateLogLevel(SellarixLogLevel level)
		{
            // Any level not listed below, including Error, maps to error severity. Debug maps to
            // trace.
            int severity = EventLog.SEVERITY_ERROR;

            switch (level)
			{
			case SellarixLogLevel.Info:
                severity = EventLog.SEVERITY_INFORMATION;
				break;

			case SellarixLogLevel.Warning:
                severity = EventLog.SEVERITY_WARNING;
				break;

			case SellarixLogLevel.Debug:
                severity = EventLog.SEVERITY_TRACE;
				break;
			}

			return severity;
		}
		
		#endregion
	}
}
