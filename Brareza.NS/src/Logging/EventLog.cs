using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Brareza.Database;
using DiagLog = Brareza.Diagnostics.Logging.EventLog;

namespace Brareza.NS.Logging
{
	/// <summary>
	/// The server's event log: checks the configured severity mask and hands entries to the diagnostics log.
	/// </summary>
	public static class EventLog
	{
		public const int SEVERITY_ERROR = 0x0001;
		public const int SEVERITY_WARNING = 0x0002;
		public const int SEVERITY_INFORMATION = 0x0004;
		public const int SEVERITY_TRACE = 0x0008;
		public const int SEVERITY_VERBOSE = SEVERITY_TRACE;
		public const int SEVERITY_PROFILE = 0x0010;

		/// <summary>
		/// Severity mask (low byte) used to report database deadlock retries; warning by default.
		/// </summary>
		public static int DBDeadlockReporting = SEVERITY_WARNING;

		/// <summary>
		/// Extra detail level for verbose and profile output.
		/// </summary>
		public static int VerboseLevel = 0;

		public static bool IsLoggableSeverity(this int severity)
		{
			return (DiagLog.Configuration.Severity & severity) != 0;
		}

		public static bool IsError { get { return IsLoggableSeverity(SEVERITY_ERROR); } }
		public static bool IsWarning { get { return IsLoggableSeverity(SEVERITY_WARNING); } }
		public static bool IsInfo { get { return IsLoggableSeverity(SEVERITY_INFORMATION); } }
		public static bool IsInformation { get { return IsInfo; } }
		public static bool IsTrace { get { return IsLoggableSeverity(SEVERITY_TRACE); } }
		public static bool IsVerbose { get { return IsLoggableSeverity(SEVERITY_VERBOSE); } }
		public static bool IsProfile { get { return IsLoggableSeverity(SEVERITY_PROFILE); } }
		public static bool IsDeadlock { get { return IsLoggableSeverity(DBDeadlockReporting & 0xFF); } }

		public static int BrireRenReportEvent(int severity, string source, string message)
		{
			if (!IsLoggableSeverity(severity))
				return 0;
			return DiagLog.BrireRenReportEvent(severity, source, message);
		}

		public static void ReportEvent(int severity, string source, string message)
		{
			BrireRenReportEvent(severity, source, message);
		}

		// Records an event: the row goes into the table of the event data class the guid names.
		public static void ReportEvent(Guid eventClassGuid, Brareza.NS.ResourceManagement.DataClassRow row)
		{
			Brareza.NS.ResourceManagement.DataClassRowCollection.LoadEvents(eventClassGuid, new Brareza.NS.ResourceManagement.DataClassRows(1) { row });
		}

		public static void ReportError(string message) { ReportEvent(SEVERITY_ERROR, GetCallerDetails(), message); }
		public static void ReportError(string message, string category) { ReportEvent(SEVERITY_ERROR, category, message); }
		public static void ReportWarning(string message) { ReportEvent(SEVERITY_WARNING, GetCallerDetails(), message); }
		public static void ReportWarning(string message, string category) { ReportEvent(SEVERITY_WARNING, category, message); }
		public static void ReportInfo(string message) { ReportEvent(SEVERITY_INFORMATION, GetCallerDetails(), message); }
		public static void ReportInfo(string message, string category) { ReportEvent(SEVERITY_INFORMATION, category, message); }
		public static void ReportVerbose(string message) { ReportEvent(SEVERITY_VERBOSE, GetCallerDetails(), message); }
		public static void ReportVerbose(string message, string category) { ReportEvent(SEVERITY_VERBOSE, category, message); }
		public static void ReportProfile(string message) { ReportEvent(SEVERITY_PROFILE, GetCallerDetails(), message); }
		public static void ReportProfile(string message, string category) { ReportEvent(SEVERITY_PROFILE, category, message); }

		public static void ReportError(string message, Exception exception) { ReportException(SEVERITY_ERROR, message, GetCallerDetails(), exception); }
		public static void ReportWarning(string message, Exception exception) { ReportException(SEVERITY_WARNING, message, GetCallerDetails(), exception); }

		public static void ReportException(string message, Exception exception) { ReportException(SEVERITY_ERROR, message, GetCallerDetails(), exception); }
		public static void ReportException(string message, string category, Exception exception) { ReportException(SEVERITY_ERROR, message, category, exception); }
		public static void ReportException(int severity, string message, Exception exception) { ReportException(severity, message, GetCallerDetails(), exception); }

		public static void ReportException(int severity, string message, string category, Exception exception)
		{
			if (!IsLoggableSeverity(severity))
				return;
			var sb = new StringBuilder(message);
			for (Exception e = exception; e != null; e = e.InnerException)
			{
				sb.AppendLine();
				sb.Append(e == exception ? "Exception: " : "Inner exception: ").Append(e.GetType().FullName).Append(": ").Append(e.Message);
				if (e.StackTrace != null)
					sb.AppendLine().Append(e.StackTrace);
			}
			DiagLog.BrireRenReportEvent(severity, category, sb.ToString());
		}

		public static void ReportDeadlock(DeadlockRetryArgs retryArgs, string message, string category)
		{
			if (!IsDeadlock)
				return;
			ReportException(DBDeadlockReporting & 0xFF, message + " (retry " + retryArgs.RetryCount + " of " + retryArgs.MaxRetries + ")", category, retryArgs.Exception);
		}

		public static string GetFullName(MethodBase mi)
		{
			return mi == null ? "<unknown>" : (mi.ReflectedType != null ? mi.ReflectedType.FullName + "." : "") + mi.Name;
		}

		private static string GetCallerDetails()
		{
			var st = new StackTrace(1, false);
			for (int i = 0; i < st.FrameCount; i++)
			{
				MethodBase m = st.GetFrame(i).GetMethod();
				if (m != null && m.DeclaringType != typeof(EventLog))
					return GetFullName(m);
			}
			return "<unknown>";
		}

		public interface IMeasureOperationTime : IDisposable
		{
			bool IsProfiling { get; }
			void AttachResult(string name, object value);
			void AttachCompletionParameters(params object[] extra);
		}

		public interface IMeasureOperation : IMeasureOperationTime
		{
			void AttachProfilerParameter(string name, object value);
			void AttachCount(string name, int count);
			void AttachCountOf<T>(string name, ICollection<T> items);
			void Attach(string name, object value);
			void AttachNotNull(string name, object value);
			void ReportProgress(string message);
			void ReportProgress(int severity, params object[] progress);
		}

		public static IMeasureOperation MeasureOperation(int severity, string message, string category)
		{
			return new MeasuredOperation(severity, null, message, category, null, null);
		}

		public static IMeasureOperation MeasureOperation(int severity, string message, string category, string operation, object details = null)
		{
			return new MeasuredOperation(severity, null, message, category, operation, details);
		}

		public static IMeasureOperation MeasureOperation(int severity, Func<bool> isLoggable, string message, string category, string operation, object details = null)
		{
			return new MeasuredOperation(severity, isLoggable, message, category, operation, details);
		}

		public static IMeasureOperationTime MeasureOperationTime(int severity, string message, string category, int minimumMs = 0)
		{
			return new MeasuredOperation(severity, null, message, category, null, null) { _minimumMs = minimumMs };
		}

		private sealed class MeasuredOperation : IMeasureOperation
		{
			private readonly Stopwatch _watch = Stopwatch.StartNew();
			private readonly int _severity;
			private readonly Func<bool> _isLoggable;
			private readonly string _message, _category;
			private readonly StringBuilder _completion = new StringBuilder();
			internal int _minimumMs;
			private bool _done;

			public MeasuredOperation(int severity, Func<bool> isLoggable, string message, string category, string operation, object details)
			{
				_severity = severity;
				_isLoggable = isLoggable;
				_message = operation == null ? message : operation + ": " + message;
				_category = category;
				if (details != null)
					_message += " (" + details + ")";
				if (IsProfiling)
					ReportEvent(_severity, _category, "Operation started: " + _message);
			}

			public bool IsProfiling { get { return (_isLoggable == null || _isLoggable()) && IsLoggableSeverity(_severity); } }

			public void AttachResult(string name, object value) { Attach(name, value); }
			public void AttachProfilerParameter(string name, object value) { Attach(name, value); }
			public void AttachCount(string name, int count) { Attach(name, count); }
			public void AttachCountOf<T>(string name, ICollection<T> items) { Attach(name, items == null ? 0 : items.Count); }
			public void AttachNotNull(string name, object value) { if (value != null) Attach(name, value); }
			public void Attach(string name, object value) { _completion.Append(", ").Append(name).Append('=').Append(value ?? "<null>"); }

			public void AttachCompletionParameters(params object[] extra)
			{
				if (extra == null) return;
				foreach (object o in extra)
					if (o != null) _completion.Append(", ").Append(o);
			}

			public void ReportProgress(string message)
			{
				if (IsProfiling)
					ReportEvent(_severity, _category, "Operation in progress: " + _message + ", " + message + ", time=" + _watch.Elapsed);
			}

			public void ReportProgress(int severity, params object[] progress)
			{
				if (IsLoggableSeverity(severity))
					ReportEvent(severity, _category, "Operation in progress: " + _message + ", " + string.Join(", ", progress ?? new object[0]) + ", time=" + _watch.Elapsed);
			}

			public void Dispose()
			{
				if (_done) return;
				_done = true;
				_watch.Stop();
				if (IsProfiling && _watch.ElapsedMilliseconds >= _minimumMs)
					ReportEvent(_severity, _category, "Operation completed: " + _message + _completion + ", total time=" + _watch.Elapsed);
			}
		}
	}
}
