/*
 * Holds one process's logging settings: logs folder, base file name, size and file-count limits,
 * severity mask, and process and module names, all set by Initialize. The parameterless
 * constructor finds the folder through DiscoverLogFolder. GetFileName prefixes a severity letter
 * when that severity has its own stream, and the other virtual hooks default to false or null.
 * LoggingSeverity keeps process-wide severity and stream masks in static volatile fields. It
 * re-reads them from the registry at most once per SeverityCheckPeriod, and the Is* checks test
 * against them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;

namespace Alvovio.Installation.Logging
{
    public class LogConfig
    {
        public const int DefaultEventLoggingMaxSize = 2000;

        public const int DefaultEventLoggingMaxFiles = 200;

        public const string DefaultEventLoggingFileName = "a.log";

        protected const string unknownLabel = "<unknown>";

        /// <summary>
        /// This has the same signature as ThreadPool.QueueUserWorkItem(WaitCallback, object), so
        /// that method can be assigned to AsyncLogger.
        /// </summary>
        public delegate bool AsyncLoggerDelegate(WaitCallback callback, object state);

        protected LogConfig.AsyncLoggerDelegate m_asyncLogger;

        protected string m_fileName = "a.log";

        protected string m_loggingSubFolder = string.Empty;

        protected string m_logsFolder = string.Empty;

        protected int m_maxFiles = 200;

        protected int m_maxSize = 2048000;

        protected string m_moduleName = string.Empty;

        protected string m_processName = string.Empty;

        /// <summary>
        /// A bit mask of LoggingSeverity flags; it starts as AllSeverities, which is 31.
        /// </summary>
        protected int m_severity = LoggingSeverity.AllSeverities;

        /// <summary>
        /// Marked volatile, so a pause set on one thread is seen by logging threads without a lock.
        /// </summary>
        private volatile bool _pauseLogging;

        protected bool m_serverShutdownInProgress;

        public LogConfig(string logsFolder)
        {
            this.Initialize(logsFolder);
        }

        public LogConfig()
        {
            // With defaultToSystem true, DiscoverLogFolder always ends with a path, so this
            // constructor never stores a null folder.
            this.Initialize(LogConfig.DiscoverLogFolder(true, true));
        }

        public virtual LogConfig.AsyncLoggerDelegate AsyncLogger
        {
            get
            {
                return this.m_asyncLogger;
            }
            set
            {
                this.m_asyncLogger = value;
            }
        }

        public virtual string ProcessName
        {
            get
            {
                return this.m_processName;
            }
        }

        public virtual string ModuleName
        {
            get
            {
                return this.m_moduleName;
            }
        }

        public virtual int Severity
        {
            get
            {
                return this.m_severity;
            }
        }

        public virtual string LogsFolder
        {
            get
            {
                return this.m_logsFolder;
            }
        }

        public virtual string LoggingSubFolder
        {
            get
            {
                return this.m_loggingSubFolder;
            }
        }

        public virtual string FileName
        {
            get
            {
                return this.m_fileName;
            }
        }

        public virtual int MaxSize
        {
            get
            {
                return this.m_maxSize;
            }
        }

        public virtual int MaxFiles
        {
            get
            {
                return this.m_maxFiles;
            }
        }

        public virtual bool ServerShutdownInProgress
        {
            get
            {
                return this.m_serverShutdownInProgress;
            }
            set
            {
                this.m_serverShutdownInProgress = value;
            }
        }

        public bool PauseLogging
        {
            get
            {
                return _pauseLogging;
            }
            set
            {
                _pauseLogging = value;
            }
        }

        public virtual IDisposable CreateSecurityContext()
        {
            return null;
        }

        /// <summary>
        /// Only an exact single severity gets its own file. With base name a.log, Severity 2
        /// (Warning) and SeverityStreams 6 give wa.log. Severity 2 with SeverityStreams 1, or a
        /// combined Severity 3 that no case matches, gives a.log.
        /// </summary>
        public virtual string GetFileName(LogActivity.ILogRequest request)
        {
            if ((request.Severity & LoggingSeverity.SeverityStreams) != 0)
            {
                switch ( request.Severity )
                {
                    case LoggingSeverity.Error:
                        return string.Concat(@"e", m_fileName );
                    case LoggingSeverity.Warning:
                        return string.Concat(@"w", m_fileName);
                    case LoggingSeverity.Information:
                        return string.Concat(@"i", m_fileName);
                    case LoggingSeverity.Trace:
                        return string.Concat(@"t", m_fileName);
                    case LoggingSeverity.Profile:
                        return string.Concat(@"p", m_fileName);
                }
                
            }
            return m_fileName;
        }

        /// <summary>
        /// ResolveEntryLocation, BuildEntryXml, PerformLogFolderMaintenance and WriteEntry all
        /// return false here and leave their ref arguments untouched; they are virtual, so a
        /// subclass can override them.
        /// </summary>
        public virtual bool ResolveEntryLocation(LogActivity.ILogRequest request, ref string folder, ref string pathname)
        {
            return false;
        }

        public virtual bool BuildEntryXml(LogActivity.ILogRequest request, ref string xml)
        {
            return false;
        }

        public virtual bool PerformLogFolderMaintenance(string folder, string filename)
        {
            return false;
        }

        public virtual bool WriteEntry(LogActivity.ILogRequest request, string folder, string pathname, string xml, ref bool maintenanceRequired)
        {
            return false;
        }

        /// <summary>
        /// Returns false only when no folder is configured. Otherwise it creates the folder if
        /// needed and returns true, letting any CreateDirectory exception reach the caller.
        /// </summary>
        internal bool EnsureFolder()
        {
            if (string.IsNullOrEmpty(this.LogsFolder))
            {
                return false;
            }
            if (!Directory.Exists(this.LogsFolder))
            {
                Directory.CreateDirectory(this.LogsFolder);
            }
            return true;
        }

        /// <summary>
        /// Tries three sources in order and returns the first that works. checkProgramData false
        /// skips the second source, and defaultToSystem false makes it return null instead of
        /// falling back to the system directory.
        /// </summary>
        internal static string DiscoverLogFolder(bool checkProgramData, bool defaultToSystem)
        {
            try
            {
                // Any exception while reading or expanding the registry value is swallowed, and
                // the next source is tried.
                string path = RegistrySupport.GetValue(@"SOFTWARE\Brareza\eXpress\Event Logging\LogFile", "FilePath", null, RegistrySupport.AnyViewRoot) as string;
                if (!string.IsNullOrEmpty(path))
                {
                    // Environment variables are expanded and trailing slashes or backslashes are
                    // cut, so %SystemDrive%\Logs\ with SystemDrive set to C: becomes C:\Logs.
                    return Environment.ExpandEnvironmentVariables(path).TrimEnd(new char[2]
                    {
                        '\\',
                        '/'
                    });
                }
            }
            catch { }
            if (checkProgramData)
            {
                try
                {
                    string path2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Alvovio\SMP\Logs");
                    // This folder is taken only when it already exists; this method never creates
                    // it.
                    if (Directory.Exists(path2))
                    {
                        return path2;
                    }
                }
                catch { }
            }
            if (!defaultToSystem)
            {
                return null;
            }
            return Path.Combine(Environment.SystemDirectory, "Brareza Logs");
        }

        private void Initialize(string logsFolder)
        {
            try
            {
                // If reading the process or its main module throws, both names become <unknown>.
                Process currentProcess = Process.GetCurrentProcess();
                m_processName = currentProcess.ProcessName;
                m_moduleName = Path.GetFileName(currentProcess.MainModule.FileName);
            }
            catch
            {
                m_processName = "<unknown>";
                m_moduleName = "<unknown>";
            }            
            m_logsFolder = logsFolder;
            m_fileName = "a.log";
            m_maxSize = 2048000;
            m_maxFiles = 200;
        }
    }

    public static class LoggingSeverity
    {
        // severity constants are bitwise and logically ored together to make a 'severity mask'
        public const int Error = 1;  // 1 << 0;
        public const int Warning = 2; // 1 << 1;
        public const int Information = 4; // 1 << 2;
        public const int Trace = 8; // 1 << 3;
        public const int Profile = 16; // 1 << 4;
        /// <summary>
        /// Error through Profile are bits 1, 2, 4, 8 and 16, so AllSeverities is 31 and
        /// DefaultSeverities is 7.
        /// </summary>
        public const int AllSeverities = Error | Warning | Information | Trace | Profile;
        public const int DefaultSeverities = Error | Warning | Information;
        /// <summary>
        /// When set, IsLoggableSeverity uses CurrentSeverity as it stands and skips the registry
        /// refresh.
        /// </summary>
        public static volatile bool IsExternallyAdjustedSeverity;
        public static volatile int CurrentSeverity;
        /// <summary>
        /// If assigned, RefreshSeverity takes the mask from this delegate instead of the registry
        /// Severity value.
        /// </summary>
        public static Func<int> GetSeverity { get; set; }
        public static volatile bool InstallInProgress;
        public static TimeSpan SeverityCheckPeriod;
        /// <summary>
        /// The mask of severities that GetFileName writes to their own per-severity file; 0 sends
        /// every entry to the base file.
        /// </summary>
        public static volatile int SeverityStreams;
        private static readonly object SeveritySyncRoot;
        internal static readonly string LoggingRegistryPath;
        private static DateTime _lastSeverityUpdate;

        /// <summary>
        /// _lastSeverityUpdate starts at MinValue, so the RefreshSeverity call here reads the
        /// registry at once. GetSeverity is still null at that point, so the registry Severity
        /// value is used.
        /// </summary>
        static LoggingSeverity()
        {
            CurrentSeverity = DefaultSeverities;
            SeverityCheckPeriod = TimeSpan.FromSeconds( 5.0 );
            SeveritySyncRoot = new object( );
            LoggingRegistryPath = @"SOFTWARE\Brareza\eXpress\Event Logging\LogFile";
            _lastSeverityUpdate = DateTime.MinValue;
            RefreshSeverity( );
        }

        public static int RefreshSeverity()
        {
            // The period check happens outside the lock, so several threads can pass it together;
            // the lock makes them read one after another.
            if (DateTime.UtcNow - _lastSeverityUpdate > SeverityCheckPeriod)
            {
                lock (SeveritySyncRoot)
                {
                    try
                    {
                        InstallInProgress = RegistrySupport.GetValueIntBool( @"SOFTWARE\Brareza\AIM", "InstallInProgress", false, RegistrySupport.DefaultRoot );
                        // Each missing value keeps the current setting, except during an install,
                        // when Severity falls back to AllSeverities and SeverityStreams to 0. For
                        // example, no Severity value with InstallInProgress set yields 31.
                        CurrentSeverity = GetSeverity != null ? GetSeverity( ) : RegistrySupport.GetValueInt( LoggingRegistryPath, "Severity", InstallInProgress ? AllSeverities : CurrentSeverity, RegistrySupport.DefaultRoot );
                        SeverityStreams = RegistrySupport.GetValueInt( LoggingRegistryPath, "SeverityStreams", InstallInProgress ? 0 : SeverityStreams, RegistrySupport.DefaultRoot );
                    }
                    catch { }
                    finally
                    {
                        // Set even when a read throws, so a failing registry read is retried at
                        // most once per SeverityCheckPeriod, which is 5 seconds by default.
                        _lastSeverityUpdate = DateTime.UtcNow;
                    }
                }
            }
            return CurrentSeverity;
        }

        public static bool IsLoggableSeverity(int severity)
        {
            // Example: CurrentSeverity 7 tested against Trace (8) gives 7 & 8 = 0, so trace
            // entries are not loggable.
            if (IsExternallyAdjustedSeverity)
            {
                return (CurrentSeverity & severity) != 0;
            }
            return (RefreshSeverity( ) & severity) != 0;
        }

        public static bool IsError
        {
            get { return IsLoggableSeverity( Error ); }
        }

        public static bool IsWarning
        {
            get { return IsLoggableSeverity( Warning ); }

        }

        public static bool IsInformation
        {
            get { return IsLoggableSeverity( Information ); }
        }
        
        public static bool IsTrace
        {
            get { return IsLoggableSeverity( Trace ); }
        }
        
        public static bool IsProfile
        {
            get { return IsLoggableSeverity( Profile ); }
        }
    }
}
