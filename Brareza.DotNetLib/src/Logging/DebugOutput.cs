/*
 * Writes log messages to the System.Diagnostics trace listeners, turning each log level or report
 * kind into a three-letter tag. The Log overloads fill in any module or method name the caller
 * leaves out, taking it from the calling method that SellarixLog finds. Every path ends in the
 * static Trace method, which writes a header line and the formatted message and then flushes. The
 * class keeps no state other than the shared Instance, and it filters nothing.
 */
using System;
using System.Diagnostics;

namespace Brareza.DotNetLib.Logging
{
	/// <summary>
	/// Class provides logging to debug window.
	/// </summary>
	public class DebugOutput : IBrarezaLog
	{
		/// <summary>
		/// Shared instance used inside the library; the class holds only constants and this field,
		/// so one object serves every caller.
		/// </summary>
		internal static readonly DebugOutput Instance = new DebugOutput();

		/// <summary>
		/// Tags placed inside the brackets of each output header; ReportException and ReportError
		/// both use ERR.
		/// </summary>
		private const string ErrorMessage         = "ERR";
		private const string WarningMessage       = "WAR";
		private const string InformationalMessage = "INF";
		private const string TraceMessage         = "TRC";
		private const string ProfileMessage       = "PRO";

		public void Log(SellarixLogLevel level, string message)
		{
			// Both the module name and the method name come from the method that SellarixLog
			// reports as the caller, given this type.
			var callerMethod = SellarixLog.GetCallerMethod(typeof (DebugOutput));
			Log(level, SellarixLog.ModuleName(callerMethod), SellarixLog.MethodName(callerMethod), message);
		}

		public void Log(SellarixLogLevel level, string source, string message)
		{
			var callerMethod = SellarixLog.GetCallerMethod(typeof (DebugOutput));
			// Only the module name is derived here; the caller-supplied source takes the place of
			// the method name.
			Log(level, SellarixLog.ModuleName(callerMethod), source, message);
		}

		public void Log(SellarixLogLevel severity, string moduleName, string source, string message)
		{
			Trace(MessageType(severity), moduleName, source, message);
		}

		public bool IsSeverityCompliance(int severity)
		{
			// True for every severity, so callers that check it never drop a message.
			return true;
		}

		public int TranslateLogLevel(SellarixLogLevel level)
		{
			// The enum value is passed through as its underlying integer.
			return (int) level;
		}

		#region Report methods

// ReSharper disable InconsistentNaming

		public void ReportException(string moduleName, string source, Exception handledException, string message, params object[] arguments)
		{
			Trace(ErrorMessage, moduleName, source, message, arguments);
		}

		public void ReportException(int severity, string moduleName, string source, Exception handledException, string message, params object[] arguments)
		{
			Trace(ErrorMessage, moduleName, source, message, arguments);
		}

		public void ReportError(string moduleName, string source, string message, params object[] arguments)
		{
			Trace(ErrorMessage, moduleName, source, message, arguments);
		}

		public void ReportWarning(string moduleName, string source, string message, params object[] arguments)
		{
			Trace(WarningMessage, moduleName, source, message, arguments);
		}

		public void ReportInformational(string moduleName, string source, string message, params object[] arguments)
		{
			Trace(InformationalMessage, moduleName, source, message, arguments);
		}

		public void ReportTrace(string moduleName, string source, string message, params object[] arguments)
		{
			Trace(TraceMessage, moduleName, source, message, arguments);
		}

		public void ReportProfile(string moduleName, string source, string message, params object[] arguments)
		{
			Trace(ProfileMessage, moduleName, source, message, arguments);
		}

// ReSharper restore InconsistentNaming

		#endregion

		public static void Trace(string messageType, string moduleName, string source, string message, params object[] arguments)
		{
			// Produces a header such as "[WAR]Caching:Load", then a line break and the message
			// formatted with its arguments; Flush follows every write, so output is not held in
			// listener buffers.
			System.Diagnostics.Trace.WriteLine(SellarixLog.FormatMessage("[{0}]{1}:{2}{3}{4}", messageType, moduleName, source, Environment.NewLine, SellarixLog.FormatMessage(message, arguments)));
			System.Diagnostics.Trace.Flush();
		}

		private static string MessageType(SellarixLogLevel level)
		{
			// ERR is the default, so Error and any level without a case below come out as ERR.
			var messageType = ErrorMessage;
			switch (level)
			{
				case SellarixLogLevel.Info: messageType = InformationalMessage;
					break;
				case SellarixLogLevel.Warning: messageType = WarningMessage;
					break;
				// Debug maps to the PRO tag, not TRC.
				case SellarixLogLevel.Debug: messageType = ProfileMessage;
					break;
			}
			return messageType;
		}
	}
}
