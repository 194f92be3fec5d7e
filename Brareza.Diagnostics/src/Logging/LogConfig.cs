/*
 * Holds the settings a logger reads: the current process and module names, a severity mask, the
 * logs folder, a file name, a size limit and a file count limit, plus run-time switches. Both
 * constructors go through Initialize, which reads the process details and fills in fixed defaults.
 * Apart from AsyncLogger, ServerShutdownInProgress and PauseLogging, every property is read-only.
 * The backing fields are protected, so a derived class can assign them and override the virtual
 * getters.
 */
using System;

namespace Brareza.Diagnostics.Logging
{
	[CLSCompliant(true)]
	public class LogConfig
	{
		/// <summary>
		/// Delegate type used by logging classes for dispatching work
		/// 
		/// If non-null, the log clases will use this callback in lieu of its 
		/// default thread pool functionality for asyncronous logging
		/// (see <seealso ref="LogConfig.AsyncLogger" />)
		/// </summary>
		/// <param name="callback">WaitCallback delegate to have invoked</param>
		/// <param name="state">Parameter for the callback</param>
		/// <returns>True if callback was accepted and scheduled to run at some point in time, otherwise false.</returns>
		public delegate bool AsyncLoggerDelegate(System.Threading.WaitCallback callback, Object state);
		/// <summary>
		/// Stays null until AsyncLogger is set; while it is null the logger uses its own thread
		/// pool dispatch.
		/// </summary>
		protected AsyncLoggerDelegate m_asyncLogger = null;
		protected const string unknownLabel = @"<unknown>";
		protected string m_processName = string.Empty;
		protected string m_moduleName = string.Empty;
		/// <summary>
		/// Bit mask built from the EventLog severity flags, so errors, warnings and information are
		/// all enabled by default.
		/// </summary>
		protected int m_severity = (Brareza.Diagnostics.Logging.EventLog.SEVERITY_ERROR | 
			Brareza.Diagnostics.Logging.EventLog.SEVERITY_WARNING | 
			Brareza.Diagnostics.Logging.EventLog.SEVERITY_INFORMATION );

		protected string m_logsFolder = string.Empty;
		/// <summary>
		/// Initialize does not set this, so it stays empty unless a derived class assigns it.
		/// </summary>
		protected string m_loggingSubFolder = string.Empty;
		protected string m_fileName = string.Empty;
		protected int m_maxSize;
		protected int m_maxFiles;
		protected bool m_serverShutdownInProgress = false;
		/// <summary>
		/// Volatile, so a change made on one thread is seen by logging threads without a lock.
		/// </summary>
		private volatile bool m_pauseLogging = false;

		//--------------------------------------------------------------
		public LogConfig(string logsFolder)
		{
			this.Initialize(logsFolder);
		}

		//--------------------------------------------------------------
		public LogConfig()
		{
			
			// The default folder is "Brareza Logs" under the Windows system directory.
			this.Initialize(System.IO.Path.Combine(Environment.SystemDirectory, "Brareza Logs"));
		}
		//--------------------------------------------------------------
		public virtual AsyncLoggerDelegate AsyncLogger
		{
			get {return m_asyncLogger;}
			set {m_asyncLogger = value;}
		}
		//--------------------------------------------------------------
		public virtual string ProcessName
		{
			get {return m_processName;}
		}
		//--------------------------------------------------------------
		public virtual string ModuleName
		{
			get {return m_moduleName;}
		}
		//--------------------------------------------------------------
		public virtual int Severity
		{
			get {return m_severity;}
		}
		//--------------------------------------------------------------
		public virtual string LogsFolder
		{
			get {return m_logsFolder;}
		}
		//--------------------------------------------------------------
		public virtual string LoggingSubFolder
		{
			get {return m_loggingSubFolder;}
		}
		//--------------------------------------------------------------
		public virtual string FileName
		{
			get {return m_fileName;}
		}
		//--------------------------------------------------------------
		public virtual int MaxSize
		{
			get {return m_maxSize;}
		}
		//--------------------------------------------------------------
		public virtual int MaxFiles
		{
			get {return m_maxFiles;}
		}
		//--------------------------------------------------------------
		public virtual bool ServerShutdownInProgress
		{
			get {return m_serverShutdownInProgress;}
			set {m_serverShutdownInProgress = value;}
		}
		//--------------------------------------------------------------
		public bool PauseLogging
		{
			get {return m_pauseLogging;}
			set {m_pauseLogging = value;}
		}
		//--------------------------------------------------------------
		private void Initialize(string logsFolder)
		{
			// Reading MainModule can throw for a process whose modules cannot be inspected; any
			// exception here sets both names to the unknown label instead of failing construction.
			try
			{
				System.Diagnostics.Process currProcess = System.Diagnostics.Process.GetCurrentProcess();
				m_processName = currProcess.ProcessName;
				m_moduleName = System.IO.Path.GetFileName(currProcess.MainModule.FileName);
			}
			catch
			{
				m_processName = unknownLabel;
				m_moduleName = unknownLabel;
			}

			// The folder is stored as given, with no check that it exists or can be written.
			m_logsFolder = logsFolder;
			// Fixed defaults: the log file name, a size limit of 2097152 bytes and at most 200
			// files.
			m_fileName = "a.log";
			m_maxSize = 2097152; // 2 MB
			m_maxFiles = 200;
		}
	}
}
