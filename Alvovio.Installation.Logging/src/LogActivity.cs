/*
 * Writes log events as single-line XML records appended to files, and filters each event by
 * severity before doing any work. The public Report methods choose a severity and a source, which
 * is either the given category or the calling method found on the stack. They then go through
 * ReportEvent, which catches failures and passes them to HandleLoggingException. ReportNow checks
 * the folder, then takes an in-process lock and a cross-process mutex. ReportEntryImpl then
 * resolves the path, builds the XML and writes it. Each of these steps is first offered to the
 * LogConfig in _config, and the local default runs only when that hook declines.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Security;
using Alvovio.Installation;

namespace Alvovio.Installation.Logging
{
    public class LogActivity
    {
        /// <summary>
        /// One log record. Severity, Source and Message can be set. The other members are
        /// read-only, and in EventLogCallbackData they are fixed when the object is created.
        /// </summary>
        public interface ILogRequest
        {
            int Severity { get; set; }
            string Source { get; set; }
            string Module { get; }
            string Process { get; }
            string Message { get; set; }
            DateTime Time { get; }
            int TickCount { get; }
            int ThreadId { get; }
        }

        /// <summary>
        /// Each severity is a distinct power of two, from 1 to 16.
        /// LoggingSeverity.IsLoggableSeverity decides whether a given value is written.
        /// </summary>
        public static readonly int SEVERITY_ERROR = 1;
        public static readonly int SEVERITY_WARNING = 2;
        public static readonly int SEVERITY_INFORMATION = 4;
        public static readonly int SEVERITY_TRACE = 8;
        public static readonly int SEVERITY_PROFILE = 16;

        /// <summary>
        /// In this class only entry 0 is used, through DefaultDateTimeWriteFormat, to stamp each
        /// record.
        /// </summary>
        public static readonly string[] DateTimeFormats =
        {
			@"MM/dd/yyyy HH:mm:ss.fffffff zzz",
            @"MM/dd/yyyy HH:mm:ss.fffffff",
			@"MMM dd HH:mm:ss zzz",
			@"MMM dd HH:mm:ss"
        };

        public static readonly string DefaultDateTimeWriteFormat = DateTimeFormats[0];  // newest format

        /// <summary>
        /// The field initializers capture the thread id, tick count and UTC time when the object is
        /// constructed. A record therefore describes the moment of the report, even if it is
        /// written later or on another thread. Module and Process are not captured; they are read
        /// from _config each time, so replacing the configuration before the write changes them.
        /// </summary>
        private sealed class EventLogCallbackData : ILogRequest
        {
            private readonly int _threadId = Thread.CurrentThread.ManagedThreadId;
            private readonly int _tickCount = Environment.TickCount;
            private readonly DateTime _time = DateTime.UtcNow;

            string ILogRequest.Module { get { return _config.ModuleName; } }
            string ILogRequest.Process { get { return _config.ProcessName; } }
            DateTime ILogRequest.Time { get { return _time; } }
            int ILogRequest.TickCount { get { return _tickCount; } }
            int ILogRequest.ThreadId { get { return _threadId; } }

            public int Severity { get; set; }
            public string Message { get; set; }
            public string Source { get; set; }
        }

        private const int MaxFileMoveRetries = 5;
        /// <summary>
        /// Holds LogMessageThreadProc typed as a WaitCallback, the delegate shape that thread-pool
        /// queueing takes.
        /// </summary>
        private static readonly WaitCallback LogMessageCallback = LogMessageThreadProc;

        /// <summary>
        /// Shared by every path in this class and read at each call. The Configuration setter swaps
        /// it without taking any lock.
        /// </summary>
        private static LogConfig _config = new LogConfig();
        private static readonly object LocalSyncRoot = new object();

        /// <summary>
        /// Only the low byte, taken with &amp; 0xFF, is used. It is the severity that deadlock
        /// reports are both filtered by and logged at. The field is volatile so a change made on
        /// one thread is seen by others.
        /// </summary>
        internal static volatile int DBDeadlockReporting = /* Error */ 2;

        public static LogConfig Configuration { set { _config = value; } get { return _config; } }

        /// <summary>
        /// Makes LoggingSeverity ask this class for the current severity. A failure is only traced,
        /// so an exception never escapes the static constructor, which would otherwise make the
        /// whole type unusable.
        /// </summary>
        static LogActivity()
        {
            try
            {
                LoggingSeverity.GetSeverity = GetConfigSeverity;
            }
            catch (Exception e)
            {
                Trace.WriteLine(@"[LogActivity] " + e);
            }
        }

        private static int GetConfigSeverity()
        {
            // With no configuration, the severity falls back to LoggingSeverity's own current
            // value.
            return _config == null ? LoggingSeverity.CurrentSeverity : _config.Severity;
        }

        /// <summary>
        /// The pause flag is checked by BrireRenReportEventWrapper, ReportException and
        /// HandleLoggingException, which then drop events silently. ReportNow and
        /// BrireRenReportEvent do not consult it.
        /// </summary>
        public static bool PauseLogging { set { _config.PauseLogging = value; } get { return _config.PauseLogging; } }

        private static bool IsError { get { return LoggingSeverity.IsLoggableSeverity(SEVERITY_ERROR); } }
        private static bool IsWarning { get { return LoggingSeverity.IsLoggableSeverity(SEVERITY_WARNING); } }
        private static bool IsInformation { get { return LoggingSeverity.IsLoggableSeverity(SEVERITY_INFORMATION); } }
        private static bool IsTrace { get { return LoggingSeverity.IsLoggableSeverity(SEVERITY_TRACE); } }
        /// <summary>
        /// Verbose and trace share SEVERITY_TRACE, so they are always enabled together.
        /// </summary>
        private static bool IsVerbose { get { return LoggingSeverity.IsLoggableSeverity(SEVERITY_TRACE); } }
        private static bool IsProfile { get { return LoggingSeverity.IsLoggableSeverity(SEVERITY_PROFILE); } }
        private static bool IsDeadlock { get { return LoggingSeverity.IsLoggableSeverity(DBDeadlockReporting & 0xFF); } }

        public static bool IsLoggableSeverity(int severity)
        {
            return LoggingSeverity.IsLoggableSeverity(severity);
        }

        /// <summary>
        /// Builds a record and writes it synchronously while a security context from _config is
        /// active. The context is disposed as soon as the write returns. The return value is 0
        /// whether or not anything was written.
        /// </summary>
        public static int BrireRenReportEvent(int severity, string source, string message)
        {
            if (!LoggingSeverity.IsLoggableSeverity(severity))
                return 0;

            var data = new EventLogCallbackData { Severity = severity, Message = message, Source = source };

            using (_config.CreateSecurityContext())
                ReportNow(data);

            return 0;
        }

        /// <summary>
        /// Writes immediately on the calling thread, with no pause check and no shutdown downgrade.
        /// Note the argument order (message, then source), which is the reverse of
        /// BrireRenReportEvent.
        /// </summary>
        public static void ReportNow(int severity, string message, string source)
        {
            if (!LoggingSeverity.IsLoggableSeverity(severity))
                return;

            ReportNow(new EventLogCallbackData { Severity = severity, Message = message, Source = source });
        }

        /// <summary>
        /// The message is expanded by BuildExceptionMessage with no footer before it is written.
        /// </summary>
        public static void ReportNow(int severity, string message, string source, Exception ex)
        {
            if (!LoggingSeverity.IsLoggableSeverity(severity))
                return;

            ReportNow(new EventLogCallbackData { Severity = severity, Message = BuildExceptionMessage(message, ex, null), Source = source });
        }

        /// <summary>
        /// Creates a record without checking severity, so a caller can collect several records and
        /// pass them to the batch ReportNow. Time and thread are captured here, not at write time.
        /// </summary>
        internal static ILogRequest Wrap(int severity, string message, string source)
        {
            return new EventLogCallbackData { Severity = severity, Message = message, Source = source };
        }

        /// <summary>
        /// A param that is not an ILogRequest becomes null, and ReportNow ignores null. Every
        /// exception is swallowed, because an exception escaping a thread-pool callback ends the
        /// process.
        /// </summary>
        private static void LogMessageThreadProc(object param)
        {
            try
            {
                ReportNow(param as ILogRequest);
            }
            catch
            {
                // not much we can do here
            }
        }

        /// <summary>
        /// The caller must already hold LocalSyncRoot and the log mutex; ReportEntry and the batch
        /// ReportNow both do. Each _config hook returns true when it has handled its step itself.
        /// On false, the local default fills in the folder and path, then the XML, then performs
        /// the write.
        /// </summary>
        private static void ReportEntryImpl(ILogRequest request, ref string xml)
        {
            string folder = null;
            string pathname = null;
            if (!_config.ResolveEntryLocation(request, ref folder, ref pathname))
                pathname = ResolveEntryLocation(request, out folder); // fallback

            if (!_config.BuildEntryXml(request, ref xml))
                xml = BuildEntryXml(request); // fallback

            bool rotatedOut = false;
            // The default writer returns true once the file has reached _config.MaxSize, and that
            // result is stored in rotatedOut.
            if (!_config.WriteEntry(request, folder, pathname, xml, ref rotatedOut))
                rotatedOut = WriteEntry(pathname, xml); // fallback
        }

        /// <summary>
        /// The lock serialises threads in this process and the mutex serialises processes. The lock
        /// is taken first. If the mutex is not obtained within 5 seconds, an exception is thrown,
        /// which ReportNow catches and traces. The finally block releases the mutex only when it
        /// was obtained.
        /// </summary>
        private static void ReportEntry(ILogRequest request, ref string xml)
        {
            lock (LocalSyncRoot)
            {
                bool acquired = false;

                try
                {
                    if (!(acquired = AcquireLogMutex(5000))) // multi-process concurrency
                        throw new ApplicationException("Failed to lock onto the event logging mutex.");

                    ReportEntryImpl(request, ref xml);
                }
                finally
                {
                    ReleaseLogMutex(acquired);
                }
            }
        }

        /// <summary>
        /// The default location is LogsFolder, plus LoggingSubFolder when that is not empty, plus
        /// the file name from _config. For example, "C:\Logs", "Setup" and "a.log" give
        /// "C:\Logs\Setup\a.log". A null or empty subfolder is skipped.
        /// </summary>
        private static string ResolveEntryLocation(ILogRequest request, out string folder)
        {
            folder = _config.LogsFolder;

            string subFolder = _config.LoggingSubFolder;
            if (!string.IsNullOrEmpty(subFolder))
                folder = Path.Combine(folder, subFolder);

            return Path.Combine(folder, _config.GetFileName(request));
        }

        /// <summary>
        /// Null or empty XML returns false without opening the file. Otherwise the UTF-8 bytes,
        /// with no byte-order mark, and a newline are appended. Sharing Read and Delete lets other
        /// handles read or delete the file while it is open. For example, with MaxSize 1,048,576, a
        /// file at 1,048,000 bytes that receives 600 more reaches 1,048,600, and the method returns
        /// true.
        /// </summary>
        internal static bool WriteEntry(string pathname, string xml)
        {
            if (string.IsNullOrEmpty(xml))
                return false;

            using (var dest = new FileStream(pathname, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Delete))
            {
                byte[] data = Encoding.UTF8.GetBytes(xml);
                if (data.Length > 0)
                {
                    dest.Write(data, 0, data.Length);
                    dest.Write(EndOfLineBytes, 0, EndOfLineBytes.Length);
                }

                return dest.Length >= _config.MaxSize;
            }
        }

        /// <summary>
        /// The platform newline, which ends every record so each one occupies its own line.
        /// </summary>
        private static readonly byte[] EndOfLineBytes = Encoding.UTF8.GetBytes(Environment.NewLine);
        /// <summary>
        /// The machine name does not change, so it is encoded once rather than on every entry.
        /// </summary>
        private static readonly string HtmlEncodedMachineName = System.Web.HttpUtility.HtmlEncode(Environment.MachineName);

        /// <summary>
        /// Produces one &lt;event&gt; element. Attribute values are HTML-encoded, and the UTC
        /// capture time is converted to local time and formatted with the invariant culture. The
        /// message goes in a CDATA section, with every "]]&gt;" turned into "]*]&gt;" so the text
        /// cannot close the section early; for example, "a]]&gt;b" becomes "a]*]&gt;b". A null
        /// Message throws here, and ReportNow traces the error.
        /// </summary>
        private static string BuildEntryXml(ILogRequest state)
        {
            StringBuilder builder = StringBuilderOps.Get();

            builder.Append(@"<event date=""" +
                    state.Time.ToLocalTime().ToString(DefaultDateTimeWriteFormat, CultureInfo.InvariantCulture));

            builder.Append(@""" severity=""" + state.Severity.ToString());
            builder.Append(@""" hostName=""" + HtmlEncodedMachineName);
            builder.Append(@""" source=""" + System.Web.HttpUtility.HtmlEncode(state.Source));
            builder.Append(@""" module=""" + System.Web.HttpUtility.HtmlEncode(state.Module));
            builder.Append(@""" process=""" + System.Web.HttpUtility.HtmlEncode(state.Process));
            builder.Append(@""" pid=""" + CurrentProcessId.ToString());
            builder.Append(@""" thread=""" + state.ThreadId.ToString());
            // Environment.TickCount turns negative after about 24.9 days of uptime. The uint cast
            // prints it as 0 to 4294967295 instead.
            builder.Append(@""" tickCount=""" + ((uint)state.TickCount).ToString() + @""">");

            builder.Append(@"<![CDATA[");
            builder.Append(state.Message.Replace(@"]]>", @"]*]>"));
            builder.Append(@"]]></event>");

            return StringBuilderOps.Exit(ref builder);
        }

        /// <summary>
        /// Drops the event when logging is paused or the severity is filtered out. During server
        /// shutdown an error is logged as a warning instead. BrireRenReportEvent then checks the
        /// lowered severity again, so the entry is dropped if warnings are not loggable.
        /// </summary>
        private static void BrireRenReportEventWrapper(int severity, string source, string message)
        {
            if (_config.PauseLogging || !IsLoggableSeverity(severity))
                return;

            if (severity == SEVERITY_ERROR && _config.ServerShutdownInProgress)
                severity = SEVERITY_WARNING;

            BrireRenReportEvent(severity, source, message);
        }

        /// <summary>
        /// Every Report method funnels through here. Any exception, including one from the write,
        /// goes to HandleLoggingException together with the original message, so callers never see
        /// a logging failure.
        /// </summary>
        internal static void ReportEvent(int severity, string source, string message)
        {
            try
            {
                BrireRenReportEventWrapper(severity, source, message);
            }
            catch (Exception e)
            {
                HandleLoggingException(e, message);
            }
        }

        /// <summary>
        /// Every level method checks its severity before anything else. When the level is off, this
        /// skips both the work and, in the overloads without a category, the stack walk in
        /// GetCallerDetails.
        /// </summary>
        public static void ReportError(string message, string category)
        {
            if (!IsError)
                return;

            ReportEvent(SEVERITY_ERROR, category, message);
        }

        public static void ReportError(string message)
        {
            if (!IsError)
                return;

            // With no category, the source is the full name of the first method outside
            // LogActivity found on the stack.
            ReportEvent(SEVERITY_ERROR, GetCallerDetails(), message);
        }

        public static void ReportException(string strMessage, Exception exception)
        {
            if (!IsError)
                return;

            ReportException(strMessage, GetCallerDetails(), exception);
        }

        public static void ReportException(string strMessage, string category, Exception exception)
        {
            if (!IsError)
                return;

            ReportException(SEVERITY_ERROR, strMessage, category, exception, null);
        }

        public static void ReportException(int severity, string strMessage, Exception exception)
        {
            if (!IsLoggableSeverity(severity))
                return;

            ReportException(severity, strMessage, GetCallerDetails(), exception);
        }

        public static void ReportException(int severity, string strMessage, string category, Exception exception)
        {
            // Passing String.Empty means no footer is appended.
            ReportException(severity, strMessage, category, exception, String.Empty);
        }

        /// <summary>
        /// The trailing trace uses new StackTrace(1, true) to skip this method's own frame. If this
        /// method were inlined into its caller, that skip would drop the caller's frame instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]  // keep call stack tidy
        public static string BuildExceptionMessage(string header, Exception exception, string footer)
        {
            StringBuilder message = StringBuilderOps.Get();

            if (!string.IsNullOrEmpty(header))
                message.AppendLine(header);

            // Walks the exception chain from the outermost to the innermost. Each level adds its
            // message, its type and Source, its stack trace, any type-specific details, and a
            // blank line.
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                message.AppendLine(e.Message);

                message.AppendLine(@"   [" + e.GetType() + @" @ " + e.Source + @"]");
                message.AppendLine(e.StackTrace);

                AppendConcreteExceptionDetails(message, e);

                message.AppendLine();
            }

            // With no exception, only a blank line separates the header from the location trace.
            if (exception == null)
                message.AppendLine();

            // Records where the report was made, starting at the caller's frame with file and line
            // where symbols exist. If capturing the trace throws, a fixed line is written instead.
            try
            {
                message.AppendLine(@"Exception logged from: ");
                message.AppendLine(new StackTrace(1, true).ToString());
            }
            catch
            {
                message.AppendLine(@"Exception log location unavailable.");
            }

            if (!string.IsNullOrEmpty(footer))
                message.AppendLine(footer);

            return StringBuilderOps.Exit(ref message);
        }

        /// <summary>
        /// Builds the full message before calling ReportEvent. This method has its own catch
        /// because an exception from BuildExceptionMessage would occur outside ReportEvent's
        /// handler.
        /// </summary>
        public static void ReportException(int severity, string strMessage, string category, Exception exception, string footer)
        {
            try
            {
                if (_config.PauseLogging || !IsLoggableSeverity(severity))
                    return;

                ReportEvent(severity, category, BuildExceptionMessage(strMessage, exception, footer));
            }
            catch (Exception e)
            {
                HandleLoggingException(e, strMessage);
            }
        }

        /// <summary>
        /// The filter uses the same low byte of DBDeadlockReporting that the report is later logged
        /// at.
        /// </summary>
        public static void ReportDeadlock(string strMessage, Exception exception, int retries)
        {
            if (!IsDeadlock)
                return;

            ReportDeadlock(strMessage, GetCallerDetails(), exception, retries);
        }

        public static void ReportDeadlock(string strMessage, string category, Exception exception, int retries)
        {
            if (!IsDeadlock)
                return;

            // For example, the message "Query failed" with retries set to 3 becomes three lines:
            // "Query failed", "This is normal on systems with heavy loads.", and "Retry=3". The
            // severity is the low byte, so a DBDeadlockReporting of 0x102 logs at 2.
            ReportException(DBDeadlockReporting & 0xFF,
                string.Format(@"{0}{2}This is normal on systems with heavy loads.{2}Retry={1}", strMessage, retries, Environment.NewLine),
                category, exception);
        }

        /// <summary>
        /// Adds details only for the first type that matches: ManagementException, SqlException,
        /// COMException, or SoapException when it has a Detail. Any other type adds nothing.
        /// </summary>
        private static void AppendConcreteExceptionDetails(StringBuilder builder, Exception e)
        {
            var mex = e as ManagementException;
            if (mex != null)
            {
                builder.Append("\nManagement Exception details: code=");
                builder.Append(mex.ErrorCode);
                builder.Append(@" (0x");
                // The int cast makes ToString("X") print the raw number in hex; for example, 255
                // is printed as FF.
                builder.Append(((int)mex.ErrorCode).ToString(@"X"));
                builder.AppendLine(@")");

                // Reading ErrorInformation or its properties can throw. Any such error is ignored
                // so that the rest of the message is still built.
                try
                {
                    ManagementBaseObject errorInfo = mex.ErrorInformation;
                    if (errorInfo != null)
                    {
                        builder.AppendLine(" ClasPath: " + errorInfo.ClassPath);
                        foreach (PropertyData prop in errorInfo.Properties)
                            builder.AppendLine(@" [" + prop.Name + @"]=[" + prop.Value + @"]");
                    }
                }
                catch
                {
                }
                return;
            }

            var sqx = e as SqlException;
            if (sqx != null)
            {
                // A line number of 0 or less, or an empty procedure name, adds a null string,
                // which concatenation treats as nothing. The result is "code=1205" rather than
                // "code=1205, line=0".
                builder.AppendLine("\nSQL Exception details: code=" + sqx.Number
                    + (sqx.LineNumber > 0 ? @", line=" + sqx.LineNumber : null)
                    + (!string.IsNullOrEmpty(sqx.Procedure) ? @", procedure=" + sqx.Procedure : null)
                );
                return;
            }

            var cox = e as COMException;
            if (cox != null)
            {
                // The HRESULT is printed as hex.
                builder.AppendLine("\nCOM Exception errcode: 0x" + cox.ErrorCode.ToString(@"X"));
                return;
            }

            var sox = e as SoapException;
            if (null != sox && null != sox.Detail)
            {
                builder.AppendLine("\nSOAP Exception detail:\n" + sox.Detail.InnerXml);
            }
        }

        /// <summary>
        /// Warning, info, verbose and profile use the same pattern as the error methods. The level
        /// is checked first, then ReportEvent is called with either the category or the caller's
        /// name.
        /// </summary>
        public static void ReportWarning(string message, string category)
        {
            if (!IsWarning)
                return;

            ReportEvent(SEVERITY_WARNING, category, message);
        }

        public static void ReportWarning(string message)
        {
            if (!IsWarning)
                return;

            ReportEvent(SEVERITY_WARNING, GetCallerDetails(), message);
        }

        public static void ReportInfo(string message, string category)
        {
            if (!IsInformation)
                return;

            ReportEvent(SEVERITY_INFORMATION, category, message);
        }

        public static void ReportInfo(string message)
        {
            if (!IsInformation)
                return;

            ReportEvent(SEVERITY_INFORMATION, GetCallerDetails(), message);
        }

        public static void ReportVerbose(string message, string category)
        {
            if (!IsVerbose)
                return;

            ReportEvent(SEVERITY_TRACE, category, message);
        }

        public static void ReportVerbose(string message)
        {
            if (!IsVerbose)
                return;

            ReportEvent(SEVERITY_TRACE, GetCallerDetails(), message);
        }

        public static void ReportProfile(string message, string category)
        {
            if (!IsProfile)
                return;

            ReportEvent(SEVERITY_PROFILE, category, message);
        }

        public static void ReportProfile(string message)
        {
            if (!IsProfile)
                return;

            ReportEvent(SEVERITY_PROFILE, GetCallerDetails(), message);
        }

        /// <summary>
        /// A null method gives "&lt;unknown&gt;". Otherwise the result is the reflected type's full
        /// name, a dot, and the method name, such as "Ns.Setup.Run".
        /// </summary>
        public static string GetFullName(MethodBase mi)
        {
            return mi == null ? @"<unknown>" : mi.ReflectedType.FullName + @"." + mi.Name;
        }

        /// <summary>
        /// Counting starts at this method's own frame, which is frame 0.
        /// </summary>
        public static string GetFullName(int skipFrames)
        {
            return GetFullName(new StackFrame(skipFrames).GetMethod());
        }

        /// <summary>
        /// Walks the stack from frame 0, which is this method, and returns the first method whose
        /// reflected type's simple name is not "LogActivity". That is the first frame outside this
        /// class, and a class named LogActivity in any namespace is also skipped. If a frame or
        /// method is null, no frame qualifies, or the walk throws, the result is the method from
        /// frame 0, or null if it was never read.
        /// </summary>
        public static MethodBase GetCallerMethod(int skipFrames)
        {
            MethodBase first = null;
            try
            {
                var st = new StackTrace(0, /* fNeedFileInfo */ false);
                for (int i = st.FrameCount, j = 0; j < i; ++j)
                {
                    StackFrame sf = st.GetFrame(j);
                    if (null == sf)
                        break;

                    MethodBase m = sf.GetMethod();
                    if (null == m)
                        break;

                    if (j == 0)
                        first = m;

                    Type type = m.ReflectedType;
                    if (type != null && type.Name != @"LogActivity")
                        return m;
                }
            }
            catch
            {
            }

            return first; // best guess
        }

        public static MethodBase GetCallerMethod()
        {
            return GetCallerMethod(2);
        }

        /// <summary>
        /// Any failure in the stack walk or the name lookup gives "&lt;unknown&gt;".
        /// </summary>
        public static string GetCallerDetails(int skipFrames)
        {
            try
            {
                return GetFullName(GetCallerMethod(skipFrames + 3));
            }
            catch {}
            return @"<unknown>";
        }

        public static string GetCallerDetails()
        {
            try
            {
                return GetFullName(GetCallerMethod(2));
            }
            catch { }
            return @"<unknown>";
        }

        /// <summary>
        /// Nothing is reported while logging is paused or the server is shutting down. Otherwise
        /// the message combines the exception text and the original message. It is sent through
        /// BrireRenReportEventWrapper rather than ReportEvent, so a failure here cannot loop back
        /// into this method. If that call throws, the message goes to Trace, and the outer catch
        /// keeps any remaining error from escaping.
        /// </summary>
        private static void HandleLoggingException(Exception exception, string originalMessage)
        {
            try
            {
                if (_config.PauseLogging || _config.ServerShutdownInProgress)
                    return;

                string message = @"Failed to write to Brareza Event Log.";
                if (exception != null)
                    message += "\nReason: " + exception;
                if (originalMessage != null)
                    message += "\nOriginal message: " + originalMessage;

                try
                {
                    BrireRenReportEventWrapper(SEVERITY_ERROR, @"LogActivity.HandleLoggingException", message);
                }
                catch
                {
                    Trace.TraceError(message);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// -1 means the id has not been read yet. Two threads that race on it simply read the same
        /// id twice.
        /// </summary>
        private static int _pid = -1;

        internal static int CurrentProcessId
        {
            get
            {
                if (_pid < 0)
                    _pid = Process.GetCurrentProcess().Id;
                return _pid;
            }
        }

        /// <summary>
        /// Null requests are ignored. If the folder cannot be ensured, the entry is dropped without
        /// any trace. Every exception, including a mutex timeout, is traced and never rethrown.
        /// </summary>
        internal static void ReportNow(ILogRequest request)
        {
            if (request == null)
                return;

            string xml = null;
            try
            {
                if (!_config.EnsureFolder())
                    return; // failed

                ReportEntry(request, ref xml);
            }
            catch (Exception e)
            {
                Trace.TraceError(@"[SIM.LogActivity] " + e.Message);
            }
        }

        /// <summary>
        /// The lock and the mutex are taken once for the whole batch. Unlike the single-record
        /// overload, there is no folder check, and a mutex timeout is thrown to the caller. Inside
        /// the loop, a failing record is skipped. A ThreadAbortException is rethrown, so an abort
        /// still ends the loop and the finally block releases the mutex.
        /// </summary>
        internal static void ReportNow(IEnumerable<ILogRequest> requests)
        {
            if (requests == null)
                return;

            lock (LocalSyncRoot)
            {
                bool acquired = false;

                try
                {
                    if (!(acquired = AcquireLogMutex(5000))) // multi-process concurrency
                        throw new ApplicationException("Failed to lock onto the event logging mutex.");

                    foreach (ILogRequest request in requests)
                    {
                        try
                        {
                            string xml = null;
                            ReportEntryImpl(request, ref xml);
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    ReleaseLogMutex(acquired);
                }
            }
        }

        #region SIM64 based logging mutex

        /// <summary>
        /// Created on first use and kept for the life of the process. It stays null while creation
        /// keeps failing, and each access tries again.
        /// </summary>
        private static Mutex _mutex;

        /// <summary>
        /// Double-checked initialisation: the first check avoids the lock once the mutex exists.
        /// Because Monitor locks are reentrant, taking LocalSyncRoot here is fine even when
        /// ReportEntry already holds it. The mutex grants Everyone full control so processes under
        /// other accounts can open it. If creation fails, the property returns null.
        /// </summary>
        private static Mutex SIMLogMutex
        {
            get
            {
                if (_mutex != null)
                    return _mutex;

                lock (LocalSyncRoot)
                {
                    if (_mutex != null)
                        return _mutex; // another thread initialized it

                    try
                    {
                        bool fInited;
                        var msec = new MutexSecurity();
                        msec.SetAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));
                        var m = new Mutex(false, PrivateNameSpaceInterop.CreatePrivateNamespaceMutexName(
                            @"SIMLogger_{8DA2ECAF-1325-4415-AF50-DD6DC6579D30}", @"SIMLOGMUTEX"), out fInited, msec);
                        // The barrier comes before the field is published, so other threads cannot
                        // see the reference before the construction writes.
                        Thread.MemoryBarrier(); // flush cache
                        _mutex = m;
                    }
                    catch (Exception)
                    {
                    }
                    return _mutex;
                }
            }
        }

        /// <summary>
        /// Returns false when there is no mutex or the wait times out. An AbandonedMutexException
        /// means the previous owner exited while holding the mutex; ownership still passes to this
        /// thread, so it counts as acquired.
        /// </summary>
        private static bool AcquireLogMutex(int msTimeout)
        {
            bool acquired;
            if (SIMLogMutex != null)
            {
                try
                {
                    acquired = SIMLogMutex.WaitOne(msTimeout, /* not exiting the context */ false);
                }
                catch (AbandonedMutexException)
                {
                    acquired = true; // an abandoned mutex literally means that you've acquired it
                }
            }
            else
                return false;

            return acquired;
        }

        /// <summary>
        /// The mutex is released only after a successful acquire. Calling ReleaseMutex on a mutex
        /// this thread does not own throws ApplicationException.
        /// </summary>
        private static void ReleaseLogMutex(bool acquired)
        {
            if (acquired && _mutex != null)
                _mutex.ReleaseMutex();
        }
#endregion

#region Private Namespace Interop 

        /// <summary>
        /// Builds a private object namespace whose boundary holds the Everyone SID, and returns a
        /// mutex name inside it in the form "namespace\mutex"; for example, "NS" and "M" give
        /// "NS\M". The result is an empty string if the boundary descriptor cannot be created or
        /// the SID cannot be added to it.
        /// </summary>
        private static class PrivateNameSpaceInterop
        {
            public static string CreatePrivateNamespaceMutexName(string sNamespaceName, string sMutexName)
            {
                string sGlobalPrivateMutexName = string.Empty;
                IntPtr pBoundaryDescriptor = IntPtr.Zero;
                IntPtr pWorldSID = IntPtr.Zero;
                IntPtr iTmp = IntPtr.Zero;
                var sdWorld = new SECURITY_DESCRIPTOR();
                var saPrivateNamespace = new SECURITY_ATTRIBUTES();
                try
                {
                    // first create our private namesapce security attributes
                    saPrivateNamespace.lpSecurityDescriptor = Marshal.AllocHGlobal(Marshal.SizeOf(sdWorld));
                    saPrivateNamespace.nLength = Marshal.SizeOf(saPrivateNamespace);
                    saPrivateNamespace.bInheritHandle = false;

                    // create/open the boundary descriptor
                    pBoundaryDescriptor = CreateBoundaryDescriptor(sNamespaceName, /* no flags available */ 0);
                    if (pBoundaryDescriptor != IntPtr.Zero)
                    {
                        //
                        // create the blank sid that represents WorldSID = builtin/Everyone
                        //
                        int iSidSize = (int)SECURITY_MAX_SID_SIZE;
                        // SECURITY_MAX_SID_SIZE, 68 bytes, is enough room for any SID.
                        // CreateWellKnownSid writes the actual length back into iSidSize.
                        pWorldSID = Marshal.AllocHGlobal(iSidSize);
                        if (!CreateWellKnownSid(
                            WellKnownSidType.WorldSid,			// sid type to create
                            IntPtr.Zero,						// no domain sid nec. for well known types
                            pWorldSID,							// returned world sid buffer
                            ref iSidSize))						// returned world sid len
                            throw new ApplicationException(@"Failed to CreateWellKnownSid.");

                        //
                        // add the WorldSID to our boundary
                        //
                        if (AddSIDToBoundaryDescriptor(ref pBoundaryDescriptor, pWorldSID))
                        {
                            //
                            // initialize our security descriptor for access
                            //
                            if (!InitializeSecurityDescriptor(saPrivateNamespace.lpSecurityDescriptor, SECURITY_DESCRIPTOR_REVISION))
                            {
                                throw new ApplicationException(@"Failed to InitializeSecurityDescriptor.");
                            }

                            //
                            // FALSE == READ/WRITE ACCESS GRANTED FOR EVERYBODY
                            // TRUE == ACCESS DENIED
                            //
                            if (!SetSecurityDescriptorDacl(saPrivateNamespace.lpSecurityDescriptor, true, IntPtr.Zero, false))
                                throw new ApplicationException(@"Failed to SetSecurityDescriptorDacl.");

                            //
                            // create the namespace that is relative to local session
                            //
                            iTmp = Marshal.AllocHGlobal(Marshal.SizeOf(saPrivateNamespace));
                            // CreatePrivateNamespace takes a pointer, so the attributes struct is
                            // copied into unmanaged memory. fDeleteOld is false because iTmp is a
                            // fresh block with nothing to free.
                            Marshal.StructureToPtr(saPrivateNamespace, iTmp, /* not to be deleted */ false);
                            bool bNameSpaceCreated = false;
                            IntPtr pPrivateNamespace = CreatePrivateNamespace(iTmp, pBoundaryDescriptor, sNamespaceName);

                            //
                            // was it created or already existed?
                            //
                            if (pPrivateNamespace == IntPtr.Zero)
                            {
                                // When another process has already created the namespace, creation
                                // fails with ERROR_ALREADY_EXISTS, and the existing namespace is
                                // opened instead.
                                int iResultCode = Marshal.GetLastWin32Error();
                                if (iResultCode == ERROR_ALREADY_EXISTS)
                                    pPrivateNamespace = OpenPrivateNamespace(pBoundaryDescriptor, sNamespaceName);

                                //
                                // check name uniqueness
                                //
                                if (pPrivateNamespace == IntPtr.Zero)
                                {
                                    // If opening also fails but the error is ERROR_DUP_NAME, the
                                    // name is still treated as usable and returned.
                                    iResultCode = Marshal.GetLastWin32Error();
                                    if (ERROR_DUP_NAME == iResultCode)
                                        bNameSpaceCreated = true;
                                }
                                else
                                    bNameSpaceCreated = true;
                            }
                            else
                                bNameSpaceCreated = true;

                            if (bNameSpaceCreated)
                                sGlobalPrivateMutexName = string.Format(@"{0}\{1}", sNamespaceName, sMutexName);
                            else
                                throw new ApplicationException(@"Failed to OpenPrivateNamespace.");
                        }
                    }
                }
                catch (Exception)
                {
                    // Failures propagate unchanged. The finally block frees every allocation that
                    // succeeded, whichever step failed.
                    throw;
                }
                finally
                {
                    //
                    // free any memory we allocated
                    //
                    if (pBoundaryDescriptor != IntPtr.Zero)
                        DeleteBoundaryDescriptor(pBoundaryDescriptor);
                    if (pWorldSID != IntPtr.Zero)
                        Marshal.FreeHGlobal(pWorldSID);
                    if (saPrivateNamespace.lpSecurityDescriptor != IntPtr.Zero)
                        Marshal.FreeHGlobal(saPrivateNamespace.lpSecurityDescriptor);
                    if (iTmp != IntPtr.Zero)
                        Marshal.FreeHGlobal(iTmp);
                }

                return sGlobalPrivateMutexName;
            }

            private const int SECURITY_MAX_SID_SIZE = 68;
            private const int SECURITY_DESCRIPTOR_REVISION = 1;
            private const int ERROR_ALREADY_EXISTS = 183;
            private const int ERROR_DUP_NAME = 52;

            [DllImport(@"kernel32.dll", SetLastError = true, EntryPoint = @"ClosePrivateNamespace", CharSet = CharSet.Unicode)]
            public static extern IntPtr ClosePrivateNamespace([In] IntPtr handle, [In] int flags);

            [DllImport(@"kernel32.dll", SetLastError = true, EntryPoint = @"CreatePrivateNamespace", CharSet = CharSet.Unicode)]
            private static extern IntPtr CreatePrivateNamespace([In] IntPtr lpPrivateNamespaceAttributes, [In] IntPtr lpBoundaryDescriptor, [In] string lpAliasPrefix);

            [DllImport(@"kernel32.dll", SetLastError = true, EntryPoint = @"OpenPrivateNamespace", CharSet = CharSet.Unicode)]
            private static extern IntPtr OpenPrivateNamespace([In] IntPtr lpBoundaryDescriptor, [In] string lpAliasPrefix);

            [DllImport(@"kernel32.dll", SetLastError = true, EntryPoint = @"CreateBoundaryDescriptor", CharSet = CharSet.Unicode)]
            private static extern IntPtr CreateBoundaryDescriptor([In] string name, [In] int flags);

            [DllImport(@"kernel32.dll", SetLastError = true, EntryPoint = @"DeleteBoundaryDescriptor", CharSet = CharSet.Unicode)]
            private static extern void DeleteBoundaryDescriptor([In] IntPtr hDesc);

            [DllImport(@"kernel32.dll", SetLastError = true, EntryPoint = @"AddSIDToBoundaryDescriptor")]
            private static extern bool AddSIDToBoundaryDescriptor([In] [Out] ref IntPtr boundaryDescriptor, [In] IntPtr requiredSid);

            [DllImport(@"advapi32.dll", SetLastError = true, EntryPoint = @"CreateWellKnownSid")]
            private static extern bool CreateWellKnownSid([In] WellKnownSidType wellKnownSidType, [In, Optional] IntPtr domainSid,
                                                         [In] IntPtr pSid, [In] [Out] ref int cbSid);

            /// <summary>
            /// The sequential layout mirrors the Win32 SECURITY_ATTRIBUTES field order. The bool
            /// field marshals as a 4-byte BOOL by default.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct SECURITY_ATTRIBUTES
            {
                public int nLength;
                public IntPtr lpSecurityDescriptor;
                public bool bInheritHandle;
            }

            [StructLayout(LayoutKind.Sequential)]
            private struct SECURITY_DESCRIPTOR
            {
                private readonly byte revision;
                private readonly byte size;
                private readonly short control;
                private readonly IntPtr owner;
                private readonly IntPtr group;
                private readonly IntPtr sacl;
                private readonly IntPtr dacl;
            }

            [DllImport(@"kernel32.dll", SetLastError = true, EntryPoint = @"LocalFree")]
            public static extern IntPtr LocalFree([In] IntPtr hMem);

            [DllImport(@"advapi32.dll", SetLastError = true, EntryPoint = @"SetSecurityDescriptorDacl")]
            private static extern bool SetSecurityDescriptorDacl(IntPtr sd, bool daclPresent, IntPtr dacl, bool daclDefaulted);

            [DllImport(@"advapi32.dll", SetLastError = true, EntryPoint = @"InitializeSecurityDescriptor")]
            private static extern bool InitializeSecurityDescriptor(IntPtr pSecurityDescriptor, uint dwRevision);
        }
#endregion
    }
}
