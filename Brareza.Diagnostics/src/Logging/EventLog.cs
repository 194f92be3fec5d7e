using System;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Diagnostics;
using System.Xml;
using System.Text;
using System.Web.Services.Protocols;
using System.Runtime.InteropServices;
using System.Reflection;

using Brareza.Diagnostics;
using Brareza.Diagnostics.Logging;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.Diagnostics.Logging
{
    /// <summary>
    /// Static event log class containing methods for logging any events. All
    /// methods of this class are thread safe. Meaning that it is possible to log events
    /// from multiple threads simultaneously
    /// </summary>
    public class EventLog
    {
        //Constants
        private const int MaxFileMoveRetries		= 5;

        /// <summary> Logging error severity level constant </summary>
        public static readonly int SEVERITY_ERROR				= 0x0001;
        /// <summary> Logging warning severity level constant </summary>
        public static readonly int SEVERITY_WARNING				= 0x0002;
        /// <summary> Logging informational severity level constant </summary>
        public static readonly int SEVERITY_INFORMATION			= 0x0004;
        /// <summary> Logging trace severity level constant </summary>
        public static readonly int SEVERITY_TRACE				= 0x0008;
        /// <summary> Logging profile severity level constant </summary>
        public static readonly int SEVERITY_PROFILE				= 0x0010;

		/// <summary>
		/// The start tag that indicates a new URL is beginning
		/// </summary>
		/// <remarks>
		/// Made public so that the Brareza.LogViewer can strip them out and hyperlink the URLs.
		/// </remarks>
        public static readonly string CEDURLSTART               = "**CEDUrlStart** :";

        /// <summary>
        /// The end tag that indicates a new URL is ending
        /// </summary>
        /// <remarks>
        /// Made public so that the Brareza.LogViewer can strip them out and hyperlink the URLs.
        /// </remarks>
        public static readonly string CEDURLEND                 = "**CEDUrlEnd**";

        //Static Data
		private static LogConfig		config					= new LogConfig();
        private static object			syncRoot				= new object();
		/// <summary>
		/// One delegate instance is handed to the asynchronous logger on every report.
		/// </summary>
		private static WaitCallback		mLogMessageCallback		= new WaitCallback(LogMessageCallback);

		/// <summary>A cross process mutex that is used to help synchronize file access to the Log file.</summary>
		private static Mutex mMutex = null;

		/// <summary>
		/// Snapshot of one report. Time and TickCount are set when the object is built on the
		/// reporting thread, so an entry written later by the asynchronous logger still carries the
		/// moment of the call.
		/// </summary>
		private class EventLogCallbackData
		{
			public int				Severity				= 0;
			public string			Source					= string.Empty;
			public string			Module					= string.Empty;
			public string			Process					= string.Empty;
			public string			Message					= string.Empty;
			public	DateTime		Time					= DateTime.UtcNow;
			public	int				TickCount				= Environment.TickCount;
			public string			LoggingSubFolder		= string.Empty;
			/// <summary>
			/// Stays -1 only until BrireRenReportEvent fills in the reporting thread's managed id.
			/// </summary>
			public int				ThreadId				= -1;	// This is the Managed thread Id
		}

		// static constructor for the routines in this namesapce (initializes
		// the mMutex member variable)
		static EventLog()
		{
			bool	uniqueMutex = false;
			MutexSecurity	mutexSecurity = new MutexSecurity();

			// Everyone gets full control so that processes running under other accounts can open
			// the mutex. This security applies only when this call creates the mutex; if it
			// already exists, the existing object is opened as is.
			mutexSecurity.SetAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
				MutexRights.FullControl, AccessControlType.Allow));

			// The Global\ prefix gives one mutex for all sessions on the machine. It is created
			// unowned, and ownership is taken only in LogMessage around each write.
			mMutex = new Mutex(false, "Global\\CELOGMUTEX", out uniqueMutex, mutexSecurity);
		}


        /// <summary>
        /// Configuration to control the logging performed.
        /// </summary>
        /// <remarks>
        /// The setter for Configuration allows the entire logging configuration to be
        /// set at once (instead of individual properties of LogConfig).
        /// </remarks>
        public static LogConfig Configuration
        {
            get
            {
                return config;
            }
            set
            {
                // Replacing the object also replaces PauseLogging. Reports already queued read the
                // new object's Severity, LogsFolder, FileName and size limits when they are
                // written.
                config = value;
            }
        }

        /// <summary>
        /// When set, every report is handed to this logger instead of the log file.
        /// </summary>
        public static ILogger Logger { get; set; }

        public static bool IsTrace { get { return (config.Severity & SEVERITY_TRACE) != 0; } }

        public static bool IsProfile { get { return (config.Severity & SEVERITY_PROFILE) != 0; } }

        public static bool IsVerbose { get { return IsTrace; } }

        public static bool PauseLogging
        {
            get
            {
                // Forwards to whichever LogConfig is current, so it follows a Configuration
                // replacement.
                return config.PauseLogging;
            }
            set
            {
                config.PauseLogging = value;
            }
        }

        /// <summary>
        /// Logs an event to the Brareza event log
        /// </summary>
        /// <param name="severity">Severity level for this event</param>
        /// <param name="source">The component reporting the event</param>
        /// <param name="message">The logging message to use for parameterized logging</param>
        /// <returns>Returns 0 for success, -1 for failure</returns>
        public static int BrireRenReportEvent(int severity, string source, string message)
        {
			ILogger logger = Logger;
			if (logger != null)
				return logger.ReportEvent(severity, source, message);

			// Module, process, subfolder and thread id are captured here at call time. The log
			// folder, file name and limits are read later, at write time.
			EventLogCallbackData callBackData	= new EventLogCallbackData();

			callBackData.Severity				= severity;
			callBackData.Source					= source;
			callBackData.Module					= config.ModuleName;
			callBackData.Process				= config.ProcessName;
			callBackData.Message				= message;
			callBackData.LoggingSubFolder		= config.LoggingSubFolder;
			callBackData.ThreadId				= System.Threading.Thread.CurrentThread.ManagedThreadId;

			// When an asynchronous logger is set, the entry is only queued, so returning does not
			// mean it was written. The result is 0 on every path because write failures are
			// swallowed inside LogMessage.
			if (config.AsyncLogger != null)
			{
				config.AsyncLogger(mLogMessageCallback, callBackData);
			}
			else
			{
				LogMessageCallback(callBackData);
			}

            return 0;
        }


		private static void LogMessageCallback(object stateInfo)
		{
			EventLogCallbackData	msg		= (EventLogCallbackData) stateInfo;

			LogMessage(msg.Severity, msg.Source, msg.Module, msg.Process, msg.Message, msg.Time, msg.TickCount, msg.LoggingSubFolder, msg.ThreadId);
		}


		/// <summary>
		/// Accepts a log message and logs it to a file according to the current configuration settings
		/// </summary>
		/// <param name="severity">Severity of the event being logged</param>
		/// <param name="source">Source of the event being logged</param>
		/// <param name="module">Module of the event being logged</param>
		/// <param name="process">Process of the event being logged</param>
		/// <param name="message">Message of the event being logged</param>
		/// <param name="time">The time the log message was created </param>
		/// <param name="tickCount">The tick count when the log message was created </param>
		/// <param name="loggingSubFolder">The subfolder to log to.  This is appended to the default logging folder.</param>
		/// <param name="threadId">The Managed Thread Id of the thread that logged this message.</param>
		private static void LogMessage(int severity, string source, string module, string process, string message, DateTime time, int tickCount, string loggingSubFolder, int threadId)
		{
			// if we are aborting then just quit
			if (Thread.CurrentThread.ThreadState == System.Threading.ThreadState.AbortRequested)
			{
				// A thread with an abort pending writes nothing, so it never starts the locked
				// file work.
				return;
			}

			// Every failure below is swallowed and the entry is dropped, including a lock timeout
			// and any rename or write error.
			try
			{
				// Severity is a bit-mask test. For example, a configured Severity of 0x0003 lets
				// errors and warnings through and drops information (0x0004).
				if ((config.Severity & severity) != 0)
				{
					// If we are writing the same log file multiple times then lock the files so we are sure we are the only ones accessing
					// this file.
					if (config.LogsFolder.Length > 0)
					{
						// With an empty LogsFolder nothing is written at all. The lock covers the
						// size check, the rotation and the append together, so no other logging
						// process can rename the file between the check and the write.
						bool haslock = false;

						try
						{
							try
							{
								// Waits up to 5 seconds. On timeout the exception reaches the
								// outer catch and the entry is lost; haslock stays false, so no
								// release is attempted.
								haslock = mMutex.WaitOne(5000,false);

								//If we are unable to lock onto the mutex within the specified time then exit!
								if (!haslock)
									throw new ApplicationException("Failed to lock onto the event logging mutex.");
							}
							catch (AbandonedMutexException)
							{
								// If we encounter an AbandonedMutexException that means that the last process to use
								// this mutex exited abruptly without releasing the mutex. In this case we need to now
								// gain control of the mutex and continue.
								haslock = true;
							}

							// if the directory set in the configuration does not exist then
							// create the directory before logging anything
							string folder = config.LogsFolder;

							if (! Directory.Exists(folder))
								Directory.CreateDirectory(folder);

							// The subfolder comes from the report, not from the current config, so
							// a queued entry keeps the subfolder that was in force when it was
							// reported.
							if (! String.IsNullOrEmpty(loggingSubFolder))
							{
								folder = Path.Combine(folder, loggingSubFolder);

								if (! Directory.Exists(folder))
									Directory.CreateDirectory(folder);
							}

							// The same FileName is used in every subfolder, and counting and
							// rotation happen per folder.
							string	filePath		= Path.Combine(folder, config.FileName);

							// if the file exists, and if it exceeds the max size then
							// homogenise the file and create a new one
							if (File.Exists(filePath))
							{
								FileInfo	fileInfo	= new FileInfo(filePath);
							
								// The size is tested before appending. The entry that pushes the
								// file past MaxSize still goes into it, and rotation happens on
								// the next write.
								long		length		= fileInfo.Length;

								// If the log file exceeds the maximum file size then rename the file to *<number>.log
								if (length > config.MaxSize)
								{
									// get the list of all log files in the directory
									string[]	filter			= Directory.GetFiles(folder, "*.log");
								
									// The "*.log" filter counts every log file in the folder, not
									// only backups of this FileName. Other logs sharing the folder
									// count towards MaxFiles and can be deleted as the oldest.
									string		oldestFile		= String.Empty;
									DateTime	oldestFileDate	= DateTime.MaxValue;

									// if there are some files that have to be created and if this
									// file exists then aquire the modification date onto it
									int			numFiles		= filter.Length;

									// Example with MaxFiles 5: five .log files, the current one
									// included, means the oldest other file is deleted and the
									// count drops to 4, leaving room for one backup.
									if (numFiles >= config.MaxFiles)
									{
										foreach (string name in filter)
										{
											// don't delete the newest log (the log which is just about to exceed the max size)
											if (name != fileInfo.FullName)
											{											
												// Look for the oldest file and mark it for deletion
												FileInfo	info	= new FileInfo(name);
							
												// Starting from DateTime.MaxValue means the first
												// candidate is taken. If the current file is the
												// only match, oldestFile stays empty and nothing is
												// deleted.
												if (info.LastWriteTime < oldestFileDate)
												{
													oldestFile		= name;
													oldestFileDate	= info.LastWriteTime;
												}
											}											
										}											

										// now delete the file which has been marked for deletion
										if (oldestFile.Length > 0)
										{
											File.Delete(oldestFile);
											// When nothing was deleted the count stays at MaxFiles
											// or above, so the rename below is skipped and the
											// current file keeps growing.
											numFiles--;
										}
									}
                       
									// if we have an available file then try to rename the current log
									// file backup you are still under the number of files that may exist
									if (numFiles < config.MaxFiles)
									{
										bool	success		= false;
										string	currentFile	= filePath;
										int		i			= 1;
										int		retries		= 0;
							
										// while we have not renamed it then rename it
										while (!success)
										{
											string	newName		= string.Empty;

											try
											{
												string	name		= Path.GetFileNameWithoutExtension(currentFile);
												string	ext			= Path.GetExtension(currentFile);
												string	folderName	= Path.GetDirectoryName(currentFile);
												// Backups are named by putting a number before the
												// extension. For example, app.log becomes app1.log,
												// or app2.log when app1.log exists. The lowest free
												// number is used, so a number freed by deletion is
												// taken again.
												string	newFile		= name + i.ToString(CultureInfo.InvariantCulture) + ext;

												newName				= Path.Combine(folderName, newFile);

												if (! File.Exists(newName))
												{
													// The held mutex keeps other logging processes from
													// claiming the same backup name between the
													// existence check and the move.
													File.Move(filePath, newName);
													success			= true;
												}
												else
												{
													i++;
												}
											}
											catch (IOException)
											{
												// Exception:	Access to the path 'blah.log.' is denied.
												// Exception:	Sharing violation on path blah.log.

												// If this is true then either some system monitor is reading the file, virus checker is reading
												// the file, or some other process has the file open, so we just need to escape gracefully, and
												// try again a few times before giving up.
												//
												// We don't want these type of exceptions to alarm a customer
												retries++;

												// An IOException does not advance i, so each retry
												// targets the same name, immediately and with no
												// delay. On the sixth failure the loop gives up and
												// the entry is appended to the oversized file.
												if (retries > MaxFileMoveRetries)
												{
													// Break from our while loop so that we don't constantly spin
													// just because this file is locked.
													break;
												}
											}
										}
									}
								}
							}

							//Get the process id for this process.
							int	currentProcessId	= Process.GetCurrentProcess().Id;

							// Open a log file and append to it
							StringWriter	sw		= new StringWriter(CultureInfo.InvariantCulture);
							// The entry is built in memory first, so the file is opened only for a
							// single append.
							XmlTextWriter	xw		= new XmlTextWriter(sw);
		
							xw.Indentation		= 4;
							xw.Formatting		= Formatting.Indented;


							// Each entry is a standalone event element appended to the file, so
							// the file is a series of fragments rather than one XML document. The
							// message goes in CDATA so markup in it is kept verbatim. A message
							// containing "]]>" makes XmlTextWriter throw, and the entry is
							// dropped.
							xw.WriteStartElement("event");
							// Time is UTC, hence the literal +00:00, for example "Mar 05 14:07:09
							// +00:00". No year is written.
							xw.WriteAttributeString("date",			time.ToString("MMM dd HH':'mm':'ss +00:00", CultureInfo.InvariantCulture));
							xw.WriteAttributeString("severity",		severity.ToString());
							xw.WriteAttributeString("hostName",		Environment.MachineName);
							xw.WriteAttributeString("source",		source);
							xw.WriteAttributeString("module",		module);
							xw.WriteAttributeString("process",		process);
							xw.WriteAttributeString("pid",			currentProcessId.ToString());
							xw.WriteAttributeString("thread",		threadId.ToString());
							xw.WriteAttributeString("tickCount",	tickCount.ToString());
              
							//Using xw.WriteCData to stop XML from entitizing the tags.
							xw.WriteCData(message);
							
							xw.WriteEndElement();
							sw.Flush();

							// Opened in append mode and closed after each entry, so the file
							// handle is never held outside the mutex.
							using (StreamWriter fileWriter = new StreamWriter(filePath, true, System.Text.Encoding.UTF8))
							{
								fileWriter.WriteLine(sw.ToString());
							}
						}
						finally
						{
							// close the handle on the mutex no matter what exceptions occurred
							// in the synchronized block of code above.
							if (haslock)
								mMutex.ReleaseMutex();
						}
					}
				}
			}
			catch (Exception)
			{
				// There is no way to log an exception that occurs in this code.
			}
		}

		/// <summary>
		/// A method to call the BrireRenReportEvent call safely, in case of logging exception.
		/// Do not call this API from anywhere else since it bypasses the Profiling check
		/// in ReportEvent.
		/// </summary>
		/// <param name="severity"></param>
		/// <param name="source"></param>
		/// <param name="message"></param>
		static private void BrireRenReportEventWrapper(int severity, string source, string message)
		{
			// A pause drops the report before any routing or profiling.
			if (config.PauseLogging)
			{
				return;
			}

			// During server shutdown errors are logged as warnings, so a Severity mask without the
			// warning bit drops them.
			if (config.ServerShutdownInProgress && (severity == SEVERITY_ERROR))
			{
				severity = SEVERITY_WARNING;
			}

			// route through the profilier API that is being used to interface into
			// the actual logger that the running code must call into.
			if (CodeProfiler.ProfilingEnabled)
			{
				// We could set the callback earier but the static constructor may not of been called so we
				// at this point in the code ensure that the callback is set.  We need to do this instead of 
				// setting it when we load config because we sometimes use a LogEntry which does not require the 
				// Brareza.Common.dll 
				if (LogProxy.InnerReportEvent == null)
				{
					// Double-checked so that only one thread installs the delegate. The unlocked
					// test skips the lock once it is set.
					lock (LogProxy.SyncRoot)
					{
						if (LogProxy.InnerReportEvent == null)
						{
							LogProxy.InnerReportEvent	= new ReportEventDelegate(BrireRenReportEvent);
						}
					}
				}

				LogProxy.ReportEvent(severity, source, message);
			}
			else
			{
				BrireRenReportEvent(severity, source, message);
			}
		}


		//****************************************************************************************
		// Reports an event to the event log, and handles any exceptions that may be
		// thrown.
		//****************************************************************************************
		static private void ReportEvent(int severity, string source, string message)
		{
			try
			{
				// Any exception from routing or writing goes to HandleLoggingException, which
				// never throws, so reporting never throws to the caller.
				BrireRenReportEventWrapper(severity, source, message);
			}
			catch(Exception exception)
			{
				HandleLoggingException(exception, message);
			}
		}
    
		/// <summary>
		/// Reports an error event to the event log
		/// </summary>
		/// <remarks>
		/// This method assumes you have called such as GetCallerMethod() in which to
		/// determine the source.  If instead you want to manually specify the category/source,
		/// use ReportError(string, string).
		/// </remarks>
		/// <param name="message">Message to be logged</param>
		public static void ReportError(string message, string category)
		{
			ReportEvent(SEVERITY_ERROR, category, message);
		}

		/// <summary>
		/// Reports an error event to the event log
		/// </summary>
		/// <remarks>
		/// This method will try to automatically determine the method, class, and part to show up in the "source"
		/// description.  If you have or know a way to narrow it down to something better, then you can call
		/// ReportError(string, string) to supply the information or category/source (the 2nd parameter).
		/// </remarks>
		/// <param name="message">Message to be logged</param>
		public static void ReportError(string message)
		{
			ReportError(message, GetCallerDetails());
		}

		/// <summary>
		/// Reports an event to the event log with a given message and exception.
		/// </summary>
		/// <remarks>
		/// This method will try to automatically determine the method, class, and part to show up in the "source"
		/// description.  If you have or know a way to narrow it down to something better, then you can call
		/// ReportError(string, string) to supply the information or category/source (the 2nd parameter).
		/// </remarks>
		/// <param name="strMessage">The strMessage thrown by the exception</param>
		/// <param name="exception">The exception thrown by the method</param>
		public static void ReportException(string strMessage, Exception exception)
		{
			ReportException(strMessage, GetCallerDetails(), exception);
		}

		/// <summary>
		/// Reports an event to the event log with a given message and exception.
		/// </summary>
		/// <param name="strMessage">The strMessage thrown by the exception</param>
		/// <param name="category">specify the category of the problem</param>
		/// <param name="exception">The exception thrown by the method</param>
		public static void ReportException(string strMessage, string category, Exception exception)
		{
			ReportException(SEVERITY_ERROR, strMessage, category, exception);
		}

		/// <summary>
		/// Reports an event to the event log with a given message and exception.
		/// </summary>
		/// <remarks>
		/// This method will try to automatically determine the method, class, and part to show up in the "source"
		/// description.  If you have or know a way to narrow it down to something better, then you can call
		/// ReportError(string, string) to supply the information or category/source (the 2nd parameter).
		/// </remarks>
		/// <param name="severity">specify the severity of the exception</param>
		/// <param name="strMessage">The strMessage thrown by the exception</param>
		/// <param name="exception">The exception thrown by the method</param>
		public static void ReportException(int severity, string strMessage, Exception exception)
		{
			ReportException(severity, strMessage, GetCallerDetails(), exception);
		}

		/// <summary>
		/// Reports an event to the event log with a given message and exception.
		/// </summary>
		/// <param name="strMessage">The strMessage thrown by the exception</param>
		/// <param name="category">specify the category of the problem</param>
		/// <param name="severity">specify the severity of the exception</param>
		/// <param name="exception">The exception thrown by the method</param>
		public static void ReportException(int severity, string strMessage, string category, Exception exception)
		{
        	// Checking PauseLogging here skips building the strings and the stack trace while
        	// paused.
        	try
        	{			
           		// If there is no PauseLogging we log the appropriate items
            		if (!config.PauseLogging)
            		{
					StringBuilder exceptionDetailsBuilder = new StringBuilder();
					StringBuilder exceptionExtraDetailsBuilder = new StringBuilder();
					
					if (exception != null)
					{
		                // exception.ToString already includes inner exceptions and the throw-site
		                // stack. The loop below adds only type, source and COM or SOAP details for
		                // each level.
		                exceptionDetailsBuilder.AppendFormat("Exception Details: {0}", exception);

		                exceptionExtraDetailsBuilder.AppendFormat("Extra Details:  Type={0} Src={1}", exception.GetType().FullName, exception.Source);
		                AppendConcreteExceptionDetails(exceptionExtraDetailsBuilder, exception);
		                
		                // Reuses the parameter to walk the InnerException chain, adding one "Inner
		                // Extra Details" block per level.
		                while ((exception = exception.InnerException) != null)
		                {
							exceptionExtraDetailsBuilder.AppendFormat("{2}{2}  Inner Extra Details:  Type={0} Src={1}", exception.GetType().FullName, exception.Source, Environment.NewLine);
		                	AppendConcreteExceptionDetails(exceptionExtraDetailsBuilder, exception);
		                }						
					}
					

		            StringBuilder	exceptionLocationBuilder = new StringBuilder();
					
                			try
					{
						// This is the stack of the logging call, not of the throw, so it shows
						// where the exception was reported.
						StackTrace	st = new StackTrace();
						exceptionLocationBuilder.AppendFormat("Exception logged from:{1}{0}", st, Environment.NewLine);
					}
					catch
					{
						exceptionLocationBuilder.Append("Exception log location unavailable.");
					}
					// Resulting layout: the message, a blank line, then "( details )", "( logged
					// from )" and "( extra details )" on their own lines. Argument 3 comes before
					// argument 2, so the location precedes the extra details.
					ReportEvent(severity, category, string.Format("{0}{4}{4}( {1} ){4}( {3} ){4}( {2} )", strMessage, exceptionDetailsBuilder, exceptionExtraDetailsBuilder, exceptionLocationBuilder, Environment.NewLine));
				}
        	}
        	catch(Exception exceptionLogging)
        	{
				HandleLoggingException(exceptionLogging, strMessage);
        	}
		}

		/// <summary>
		/// Reports an event to the event log.
		/// </summary>
		/// <remarks>
		/// This method will try to automatically determine the method, class, and part to show up in the "source"
		/// description.  If you have or know a way to narrow it down to something better, then you can call
		/// ReportError(string, string) to supply the information or category/source (the 2nd parameter).
		/// </remarks>
		/// <param name="strMessage">The strMessage to be logged</param>
		/// <param name="exception">The SqlException thrown by the method</param>
		/// <param name="retries">The retry count to insert at the end of the strMessage</param>
		public static void ReportDeadlock(string strMessage, Exception exception, int retries)
		{
			ReportDeadlock(strMessage, GetCallerDetails(), exception, retries);
		}

		/// <summary>
		/// Reports an event to the event log.
		/// </summary>
		/// <param name="strMessage">The strMessage to be logged</param>
		/// <param name="category">specify the category of the problem</param>
		/// <param name="exception">The SqlException thrown by the method</param>
		/// <param name="retries">The retry count to insert at the end of the strMessage</param>
		public static void ReportDeadlock(string strMessage, string category, Exception exception, int retries)
		{
			// Deadlocks are logged as warnings. For example, "Save failed" with 3 retries gives
			// "Save failed", "This is normal on systems with heavy loads." and "Retry=3" on three
			// lines.
			ReportException(SEVERITY_WARNING, string.Format("{0}{2}This is normal on systems with heavy loads.{2}Retry={1}", strMessage, retries, Environment.NewLine), category, exception);
		}

		/// <summary>
		/// Appends details about special exceptions to the trace if any exists.
		/// </summary>
		/// <param name="builder">The string builder that is being used to produce a trace file.</param>
		/// <param name="e">The exception that is to be processed for more trace data.</param>
		private static void AppendConcreteExceptionDetails(StringBuilder builder, Exception e)
		{
			// A COMException adds only its error code and returns, so the SOAP check is never
			// reached for it.
			COMException comException = e as COMException;

			if (comException != null)
			{
				builder.AppendFormat("{0}COM Exception errcode = {1}", Environment.NewLine, comException.ErrorCode);
				return;
			}
			
			SoapException soapException = e as SoapException;

			// The SOAP detail is added only when Detail is present.
			if (soapException != null && soapException.Detail != null)
				builder.AppendFormat("{0}SOAP Exception detail = {1}", Environment.NewLine, soapException.Detail.InnerXml);
		}

		/// <summary>
		/// Reports a warning event to the event log
		/// </summary>
		/// <remarks>
		/// This method assumes you have called such as GetCallerMethod() in which to
		/// determine the source.  If instead you want to manually specify the category/source,
		/// use ReportError(string, string).
		/// </remarks>
		/// <param name="message">The message to log</param>
		/// <param name="category">The method that the message came from</param>
		public static void ReportWarning(string message, string category)
		{
			ReportEvent(SEVERITY_WARNING, category, message);
		}

		/// <summary>
		/// Reports a warning event to the event log
		/// </summary>
		/// <remarks>
		/// This method will try to automatically determine the method, class, and part to show up in the "source"
		/// description.  If you have or know a way to narrow it down to something better, then you can call
		/// ReportError(string, string) to supply the information or category/source (the 2nd parameter).
		/// </remarks>
		/// <param name="message">The message to log</param>
		public static void ReportWarning(string message)
		{
			ReportWarning(message, GetCallerDetails());
		}

		/// <summary>
		/// Reports an information event to the event log
		/// </summary>
		/// <param name="message">The message to log</param>
		/// <param name="category">The method that the message came from</param>
		public static void ReportInfo(string message, string category)
		{
			ReportEvent(SEVERITY_INFORMATION, category, message);
		}

		/// <summary>
		/// Reports an information event to the event log
		/// </summary>
		/// <param name="message">The message to log</param>
		public static void ReportInfo(string message)
		{
			ReportInfo(message, GetCallerDetails());
		}

		/// <summary>
		/// Reports a verbose event to the log
		/// </summary>
		/// <param name="message">The message to log</param>
		/// <param name="category">The method that the message came from</param>
		public static void ReportVerbose(string message, string category)
		{
			ReportEvent(SEVERITY_TRACE, category, message);
		}

		/// <summary>
		/// Reports a verbose event to the log
		/// </summary>
		/// <param name="message">The message to log</param>
		public static void ReportVerbose(string message)
		{
			ReportVerbose(message, GetCallerDetails());
		}

		/// <summary>
		/// Reports a profile event to the log
		/// </summary>
		/// <param name="message">The message to log</param>
		/// <param name="category">The method that the message came from</param>
		public static void ReportProfile(string message, string category)
		{
			ReportEvent(SEVERITY_PROFILE, category, message);
		}

		/// <summary>
		/// Reports a profile event to the log
		/// </summary>
		/// <param name="message">The message to log</param>
		public static void ReportProfile(string message)
		{
			ReportProfile(message, GetCallerDetails());
		}

		/// <summary>
		/// Attempts to find out which method called the currently executing method.
		/// </summary>
		/// <remarks>Walks up the stack past any EventLog methods.</remarks>
		/// <returns>The MethodBase object of the called method, or null if the information cannot be found.</returns>
       	public static MethodBase GetCallerMethod()
       	{
			MethodBase	methodBase		= null;

    		try
    		{
				//Start out at 0. We want to go one past any event log methods.
				StackFrame stackFrame = null;
				// Frame 0 is this method itself. The loop skips it along with every other frame
				// whose type is named EventLog. The test compares the simple type name, so a class
				// called EventLog in any namespace is skipped too.
				int nFramesUp = 0;

				do 
				{
					stackFrame = new StackFrame(nFramesUp);
					nFramesUp++;
				} while ((stackFrame != null) && (stackFrame.GetMethod() != null) && (stackFrame.GetMethod().ReflectedType.Name == "EventLog"));

				// Past the top of the stack GetMethod returns null, which ends the walk. Any
				// exception while walking leaves the result null.
				if ((stackFrame != null) && (stackFrame.GetMethod() != null))
				{
					methodBase = stackFrame.GetMethod();
				}
			}
			catch{}
			
			return methodBase;
		}

		/// <summary>
		/// Attempts to find out which method called the currently executing method.
		/// </summary>
		/// <remarks>Walks up the stack past any EventLog methods and describes the first
		/// frame outside of this class.</remarks>
		/// <returns>A string for the callers information ll.</returns>
       	public static string GetCallerDetails()
       	{
       		try
       		{
				//Start out at 0. We want to go one past any event log methods.
				StackFrame stackFrame = null;
				// Same walk as GetCallerMethod. The result is the namespace-qualified type
				// followed by the method name, for example "MyApp.Worker.Run".
				int nFramesUp = 0;

				do 
				{
					stackFrame = new StackFrame(nFramesUp);
					nFramesUp++;
				} while ((stackFrame != null) && (stackFrame.GetMethod() != null) && (stackFrame.GetMethod().ReflectedType.Name == "EventLog"));

				if ((stackFrame != null) && (stackFrame.GetMethod() != null))
				{
					return string.Format("{0}.{1}", stackFrame.GetMethod().ReflectedType.FullName, stackFrame.GetMethod().Name);
				}

				return "Event caller location details unavailable due to no valid stack frame.";
			}
			catch (Exception e)
			{
				// e.ToString can itself throw, hence the inner try and the fixed fallback text.
				try
				{
					return "Event caller location details unavailable due to exception. Reason: " + e.ToString();
				}
				catch{}
			}
			return "Event caller location details unavailable due to exception which could not have its details viewed.";
		}

		/// <summary>
		/// This method contains handling instructions for Exceptions caused internally while
		/// we are trying to report an event (presumably an exception that occured in the first place).
		/// </summary>
		/// <param name="exception">The exception thrown by StreamWriter that our caller method tried to catch.</param>
		/// <param name="originalMessage">The original exception message that our caller was trying to get logged to Event Viewer and log files.</param>
		private static void HandleLoggingException(Exception exception, string originalMessage)
		{
			try
			{
				// Returns without logging during a pause or shutdown, so failures in those states
				// leave no record.
				if ((config.PauseLogging) || (config.ServerShutdownInProgress))
				{
					// If PauseLogging is TRUE, then we are in this mode for a specific reason and will not make logging attempts.
					return;
				}
				string	logMessage	= "Failed to write to Brareza Event Log.";

				try
				{
					// Guarded because exception.ToString can throw.
					logMessage = logMessage + string.Format("{0}Reason: {1}", Environment.NewLine, exception.ToString());
				}
				catch{}

				if (originalMessage != null)
				{
					logMessage = logMessage + string.Format("{0}Original message: {1}", Environment.NewLine, originalMessage);
				}

				// Call BrireRenReportEventWrapper here instead of ReportEvent because we don't want to swallow an exception just
				// because we crafted our message right.
				try
				{
					// Calling the wrapper directly, not ReportEvent, sends a failure here to Trace
					// instead of back into this method, so there is no recursion. The outer catch
					// makes sure this method never throws.
					BrireRenReportEventWrapper(SEVERITY_ERROR, "EventLog.HandleLoggingException", logMessage);
				}
				catch
				{
					// if this method fails, then let's just punt.
					// We dump the error to the trace.
					Trace.TraceError(logMessage);
				}
			}
			catch {}
		}

	}
}
