/*
 * Writes the profiler's own diagnostic messages to a rotating log file shared by processes, with
 * an in-process queue in front of the disk work. Write maps a LogSeverity onto a bit flag, records
 * the process, thread and time on the calling thread, and QueueLogMessage passes the entry to a
 * single background thread that is started on first use. FlushQueuedLogMessages then calls
 * LogMessage for each entry in order. LogMessage sets up once, filters by a registry severity mask
 * refreshed every five seconds, takes a machine-wide named mutex, rotates the file when it is too
 * large and appends one event line. Registry switches, re-read at most every five seconds, drop
 * ProfilerEnhanced and ProfilerTiming messages before they are queued, and every step swallows its
 * exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.IO;
using Microsoft.Win32;
using System.Web;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Brareza.Profiling.Support
{
	[Serializable]
    internal class LogSupport
	{

        /// <summary>
        /// Switches loaded by UpdateFromRegistry under a lock and read by the properties without
        /// one, hence volatile.
        /// </summary>
        private static volatile bool enhancedProfilerLogging = false;
        private static volatile bool profilerSelfProfiling = false;
        private static volatile bool disableStackTraceProfiling = false;

        // performance tweaks
        private static object staticSyncRoot = new object();
        /// <summary>
        /// Created on the first queued message under the lock on logQueue, and not replaced
        /// afterward.
        /// </summary>
        private static Thread flushThread = null;
        /// <summary>
        /// Pending messages; producers and the flush thread both lock this object and use it as the
        /// Monitor signal.
        /// </summary>
        private static Queue<QueuedLogMessage> logQueue = new Queue<QueuedLogMessage>();
        /// <summary>
        /// MinValue means the registry has never been read, which forces the first refresh.
        /// </summary>
        private static DateTime lastRegistryAccess = DateTime.MinValue;

		#region Constructors

		private LogSupport()
		{

		}

		#endregion

        //create properties for current process
        private static string currentProcessName;

        /// <summary>
        /// Three states: 0 not yet tried, 1 ready, -1 failed and not retried.
        /// </summary>
        private static int logMessageInitialized;
        private static object logMessageInitializeSyncRoot = new object();
        private static string logFolder;
        /// <summary>
        /// Named mutex that serializes log file access across every process using this logger on
        /// the machine.
        /// </summary>
        private static Mutex logMessageMutex;
        /// <summary>
        /// Limit in bytes; a file larger than this is rotated before the next append.
        /// </summary>
        private static int maxLogFileSize;
        /// <summary>
        /// Upper bound on the number of *.log files in the folder, the current file included.
        /// </summary>
        private static int maxLogFileCount;
        private static string logFileName = "Profiler.log";
        //note: this value is cache randomly, but for the most part the value
        //stays the same for the profile session. If users change this value during a
        //profiling session it may affect what we pick up on.
        private static int severityFilter;
        /// <summary>
        /// MinValue forces the severity mask to be read from the registry on the first logged
        /// message.
        /// </summary>
        private static DateTime lastLogFilterUpdate = DateTime.MinValue;

        /// <summary>
        /// Bit values written as each event's severity and matched against the registry Severity
        /// mask.
        /// </summary>
        [Flags]
        private enum StandardLogSeverity
        {
            Error = 0x1,
            Warning = 0x2,
            Information = 0x4,
            Trace = 0x8,
            Profile = 0x10
        }

		#region Static Methods

        /// <summary>
        /// Messages given without a severity are logged as errors.
        /// </summary>
        public static void Write(string message)
        {
            LogSupport.Write(LogSeverity.Error, message);
        }

        /// <summary>
        /// The exception's ToString, which includes its type, message and stack trace, goes on the
        /// line after the message.
        /// </summary>
        static string FormatException (string message, Exception e)
        {
            return message + Environment.NewLine + e.ToString ();
        }

        public static void Write(LogSeverity severity, string message, Exception e)
        {
            // Checked before formatting, so a disabled diagnostic severity costs no string
            // building.
            if (severity == LogSeverity.ProfilerEnhanced && !EnhancedProfilerLogging)
                return;
            if (severity == LogSeverity.ProfilerTiming && !TimingProfilerLogging)
                return;
            Write (severity, FormatException(message, e));
        }

        public static void Write( LogSeverity severity,  string message)
        {
            if (severity == LogSeverity.ProfilerEnhanced && !EnhancedProfilerLogging)
                return;
            if (severity == LogSeverity.ProfilerTiming && !TimingProfilerLogging)
                return;

            try
            {
                bool messageWritten = false;
                string source = "Profiler";
                // -1 marks a severity with no mapping in the switch; such messages go to Trace
                // under the Profiler category instead of the log file.
                int severityValue = -1;

                switch (severity)
                {
                    case LogSeverity.Error:
                        severityValue = (int)StandardLogSeverity.Error;
                        break;

                    // Warning events
                    case LogSeverity.Warning:
                        severityValue = (int)StandardLogSeverity.Warning;
                        break;

                    // Information events
                    case LogSeverity.Information:
                        severityValue = (int)StandardLogSeverity.Information;
                        break;

                    // Trace events
                    case LogSeverity.Trace:
                    // ProfilerEnhanced is stored as Trace and ProfilerTiming as Profile, so the
                    // registry mask filters them together with those levels.
                    case LogSeverity.ProfilerEnhanced:
                        severityValue = (int)StandardLogSeverity.Trace;
                        break;

                    // Profile events
                    case LogSeverity.Profile:
                    case LogSeverity.ProfilerTiming:
                        severityValue = (int)StandardLogSeverity.Profile;
                        break;
                }

                string processName;
                int processId;
                try
                {
                    // If the process cannot be inspected, the message is still queued, with module
                    // "<unknown>" and id 0.
                    Process currentProcess = Process.GetCurrentProcess();
                    processName = currentProcess.MainModule.ModuleName;
                    processId = currentProcess.Id;
                }
                catch
                {
                    processName = "<unknown>";
                    processId = 0;
                }

                if (severityValue != -1)
                {
                    
                    // Time and tick count are taken now rather than when the flush thread writes,
                    // so the log shows when the event happened.
                    QueueLogMessage(severityValue, source, processName,
                        CurrentProcessName, processId, Thread.CurrentThread.ManagedThreadId,
                        message, DateTime.UtcNow, Environment.TickCount);
                    

                    messageWritten = true;
                }

                if (!messageWritten)
                {
                    Trace.WriteLine(severity + ": " + message, "Profiler");
                }
            }
            catch
            {
                // never crash the app!!!
            }
        }

        //Create property to get the current process Name
        public static string CurrentProcessName
        {
            get
            {
                // The result is cached after the first lookup, including the "<unknown>" fallback,
                // so later reads do not touch Process again.
                if (currentProcessName == null)
                {
                    try
                    {
                        currentProcessName = Process.GetCurrentProcess().ProcessName;
                    }
                    catch
                    {
                        try
                        {
                            // Fallback name is the module file name without its extension; for
                            // example, app.exe gives app.
                            string moduleName = Process.GetCurrentProcess().MainModule.ModuleName;
                            if (moduleName != null)
                                currentProcessName = Path.ChangeExtension(Path.GetFileName(moduleName), null);
                            else
                                currentProcessName = "<unknown>";
                        }
                        catch
                        {
                            currentProcessName = "<unknown>";
                        }
                        // The name is already cached here, so this Write, which reads
                        // CurrentProcessName, does not re-enter this fallback.
                        Write (LogSeverity.ProfilerEnhanced, "Process.GetCurrentProcess().ProcessName failed.");
                    }
                }
                return currentProcessName;
            }
        }

        //Create property to get the current Thread ID
        public static int CurrentThreadID
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// Every read may reload the switches from the registry; reloads happen at most once every
        /// five seconds.
        /// </summary>
        public static bool EnhancedProfilerLogging
        {
            get
            {
                UpdateFromRegistry();
                return enhancedProfilerLogging;
            }
        }

        public static bool TimingProfilerLogging
        {
            get
            {
                UpdateFromRegistry();
                return profilerSelfProfiling;
            }
        }

        public static bool DisableStackTraceProfilerLogging
        {
            get
            {
                UpdateFromRegistry();
                return disableStackTraceProfiling;
            }
        }

        private static void UpdateFromRegistry()
        {
            // Seconds a registry read stays valid; between reloads the cached volatile fields are
            // returned.
            const int REGISTRY_EXPIRE = 5;

            // The unlocked check keeps the common path free of locking; the same test repeats
            // inside the lock so only one thread reloads after expiry.
            if (lastRegistryAccess == DateTime.MinValue || DateTime.UtcNow - lastRegistryAccess >= TimeSpan.FromSeconds(REGISTRY_EXPIRE))
            {
                lock (staticSyncRoot)
                {
                    if (lastRegistryAccess == DateTime.MinValue || DateTime.UtcNow - lastRegistryAccess >= TimeSpan.FromSeconds(REGISTRY_EXPIRE))
                    {
                        try
                        {
                            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                                "Software\\Brareza\\eXpress\\Notification Server", false))
                            {
                                // A missing key leaves the previous switch values in place.
                                if (key != null)
                                {
                                    // Only a string value of exactly "1" turns a switch on; a
                                    // value of another type, such as a DWORD, reads as off.
                                    enhancedProfilerLogging = key.GetValue("EnhancedProfilerLogging") as string == "1";
                                    profilerSelfProfiling = key.GetValue("TimingProfilerLogging") as string == "1";
                                    disableStackTraceProfiling = key.GetValue("DisableStackTraceProfilerLogging") as string == "1";
                                }
                            }
                        }
                        catch
                        {
                            // Stamped before the Write below, because Write reads
                            // EnhancedProfilerLogging, which calls this method again; the fresh
                            // stamp keeps that nested call from reloading.
                            lastRegistryAccess = DateTime.UtcNow;
                            Write(LogSeverity.ProfilerEnhanced, "Failed to get Profiler registry settings.");
                            // After a failed read, all three switches are off.
                            enhancedProfilerLogging = false;
                            profilerSelfProfiling = false;
                            disableStackTraceProfiling = false;
                        }
                        // Stamped after success or failure alike, so a failing registry read is
                        // retried at most every five seconds.
                        lastRegistryAccess = DateTime.UtcNow;
                    }
                }
            }
        }

        //create the log message queue
        private static void QueueLogMessage(int severity, string source,string module, string process,
                                            int processID, int threadID, string message, DateTime time, int tickCount)
        {
            // Thread creation and enqueue share this lock, so the flush thread can be started only
            // once.
            lock (logQueue)
            {
                if (flushThread == null)
                {
                    // Keeps the caller's ExecutionContext from flowing into the long-lived flush
                    // thread.
                    using (System.Threading.ExecutionContext.SuppressFlow ())
                    {
                        flushThread = new Thread(new ThreadStart(FlushQueuedLogMessages));
                        // A background thread does not keep the process alive at shutdown.
                        flushThread.IsBackground = true;
                        flushThread.Start();
                    }
                }
                // Once 5000 messages are pending, new ones are dropped without blocking the
                // caller.
                if (logQueue.Count < 5000)
                {
                    logQueue.Enqueue(new QueuedLogMessage(severity, source, module, process,
                                                        processID, threadID, message, time, tickCount));
                    // Wakes the flush thread if it is waiting in Monitor.Wait.
                    Monitor.PulseAll(logQueue);
                }
            }
        }

        //Create the function that flushes the queued log messages
        private static void FlushQueuedLogMessages()
        {
            try
            {
                // Handles one message per pass for the life of the thread.
                while (true)
                {
                    try
                    {
                        //create the queued message
                        QueuedLogMessage queuedMessage = null;

                        lock (logQueue)
                        {
                            // The loop covers a wake-up that finds the queue empty; Wait releases
                            // the lock while it sleeps.
                            while (logQueue.Count == 0)
                            {
                                Monitor.Wait(logQueue);
                                
                            }
                            queuedMessage = logQueue.Dequeue();
                        }

                        if (queuedMessage != null)
                        {
                            // File work runs outside the lock, so producers can keep queuing
                            // during disk I/O.
                            queuedMessage.Execute();
                        }


                    }
                    catch (ThreadAbortException)
                    {
                        // An abort is passed to the outer handler so the loop ends.
                        throw;
                    }
                    catch
                    {
                        // Any other failure pauses 200 ms and the loop goes on; the message that
                        // failed was already dequeued and is lost.
                        Thread.Sleep(200);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Cancels the automatic re-raise of the abort so the thread ends quietly.
                Thread.ResetAbort();
            }
        }

        /// <summary>
        /// Quick unlocked checks of the state come first; the same checks inside the lock make sure
        /// only one thread performs the setup.
        /// </summary>
        private static bool InitializeLogMessage()
        {
            try
            {
                //If we are already initialize return
                if (logMessageInitialized > 0)
                    return true;

                //If we failed to initialize once then do not try again
                //in case there are operational issues because we were
                //calling on startup
                if (logMessageInitialized < 0)
                    return false;

                lock (logMessageInitializeSyncRoot)
                {
                    //if we are initialize return
                    if (logMessageInitialized > 0)
                        return true;

                    //if we failed returns
                    if (logMessageInitialized < 0)
                        return false;

                    try
                    {
                        // Defaults are the application base folder, 2 MB (2 * 1024 * 1024 bytes)
                        // and 200 files; registry values override them.
                        logFolder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                        maxLogFileSize = 2097152;
                        maxLogFileCount = 200;

                        //get the registry setting, just incase they are different
                        using (RegistryKey settingRegistryKey = Registry.LocalMachine.OpenSubKey(
                            "SOFTWARE\\Brareza\\eXpress\\Event Logging\\LogFile", false))
                        {
                            if (settingRegistryKey != null)
                            {

                                // If a value is missing or not a number, the exception is
                                // swallowed below, and any setting assigned before it stays in
                                // effect.
                                logFolder = settingRegistryKey.GetValue("FilePath").ToString();
                                // MaxSize is stored in kilobytes; for example, 2048 gives 2097152
                                // bytes, the same as the default.
                                maxLogFileSize = Convert.ToInt32(settingRegistryKey.GetValue("MaxSize")) * 1024;
                                maxLogFileCount = Convert.ToInt32(settingRegistryKey.GetValue("MaxFiles"));
                       
                            }

                        }

                    }
                    catch
                    {
                        //continute
                    }

                    // Log files always go in a Profiler subfolder of the chosen folder.
                    logFolder = Path.Combine(logFolder, "Profiler");

                    //create the mutex access rule
                    MutexSecurity mutexSecurity = new MutexSecurity();
                    // Grants the Everyone SID full control, so processes running under other
                    // accounts can open the same mutex.
                    mutexSecurity.SetAccessRule(
                        new MutexAccessRule(
                        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                        MutexRights.FullControl, AccessControlType.Allow));
                    
                    //create the mutex
                    bool wasCreated;
                    // The Global prefix makes the name visible across sessions; if a mutex of that
                    // name already exists, this opens it, and it starts unowned.
                    logMessageMutex = new Mutex(false,
                        "Global\\Brareza.Profiling.Support.LogSupport.LogMessage", out wasCreated, mutexSecurity);

                    //do not create the folder!!! We do not want to create an empty folder, the folder must
                    //only be created when a new file is write out

                    //flag as initialize
                    logMessageInitialized = 1;
                    return true;
                }
            }
            catch
            {
                //mark as failed
                logMessageInitialized = -1;

                // Any failure during setup marks the logger failed for the rest of the process.
                return false;
            }
            
        }

        /// <summary>
        /// Called only through QueuedLogMessage.Execute on the flush thread. It appends one
        /// formatted event under the named mutex and rotates the file first if needed, opening the
        /// file in append mode with read sharing so viewers can read it during writes.
        /// </summary>
        private static void LogMessage(int severity, string source, string module, string process, int processID, int threadID, string message, DateTime time, int tickCount)
        {
            //initialize everything required to write out log information
            if (!InitializeLogMessage())
                return;


            //every 5 seconds we want to update our log filter variable to see if it changes,
            //we need to update this often because to profile correctly we do not want the user
            //to have to stop the profile session if they change this value from the portal
            if (lastLogFilterUpdate.AddSeconds(5) < DateTime.Now)
            {
                // If the key is absent, the previous mask stays, and the initial mask of 0 drops
                // every message; a read error sets int.MaxValue, which lets every severity
                // through.
                try
                {
                    using (RegistryKey settingRegistryKey = Registry.LocalMachine.OpenSubKey(
                        "SOFTWARE\\Brareza\\eXpress\\Event Logging\\LogFile", false))
                    {
                        if (settingRegistryKey != null)
                        {
                            // A mask of StandardLogSeverity bits; for example, 3 keeps Error (1)
                            // and Warning (2) and drops Information (4).
                            severityFilter = Convert.ToInt32(settingRegistryKey.GetValue("Severity"));
                        }
                    }
                }
                catch
                {
                    severityFilter = int.MaxValue;
                }

                //update the last log filter update
                lastLogFilterUpdate = DateTime.Now;
            }


            //filter away any message they do not want 
            if ((severity & severityFilter) == 0)
                return;



            // Set when WaitOne returns true or the mutex is taken over after being abandoned; the
            // finally releases the mutex only in those cases.
            bool mutexGotOwnership = false;
            try
            {
        
                // Waits up to 10 seconds, exiting the synchronization context first; on timeout
                // the message is dropped.
                try
                {
                    //try to get the mutex
                    if (!(mutexGotOwnership = logMessageMutex.WaitOne(10000, true)))
                    {
                        //not sure if it is wise to add any type of logging
                        //here because you could get re-entrancy issues. I would rather miss data
                        //then crash the calling code.
                        return; // failed to get ownership
                    } //else got ownership; proceed
                }
                catch (AbandonedMutexException)
                {
                    //this exception occurs when the mutex was acquired by a thread 
                    //that was not released appropriately via Mutex.ReleaseMutex before the thread exited 
                    mutexGotOwnership = true;
                }


                
                //check to see if the directory already exists
                DirectoryInfo messageFolderInfo = new DirectoryInfo(logFolder);
                // The folder is created only here, just before a write.
                if (!messageFolderInfo.Exists)
                    messageFolderInfo.Create();

                //check to see if the file already exists
                string logFilePath = Path.Combine(logFolder, LogSupport.logFileName);
                FileInfo logFileInfo = new FileInfo(logFilePath);
                if (logFileInfo.Exists)
                {
                
                    long fileSize = logFileInfo.Length;

                    // Rotation happens only once the current file is over the limit, so a file can
                    // exceed it by one message.
                    if (fileSize > LogSupport.maxLogFileSize)
                    {
                        //get all the files in the given directory
                        FileSystemInfo[] messageFileInfoArray = messageFolderInfo.GetFileSystemInfos("*.log");
                        FileSystemInfo oldestMessageFileInfo = null;
                        DateTime oldestFileCreation = DateTime.MaxValue;
                        // The count includes Profiler.log itself and every other *.log file in the
                        // folder.
                        int fileCount = messageFileInfoArray.Length;

                        // At the limit, the least recently written file other than the current one
                        // is deleted to make room.
                        if (fileCount >= LogSupport.maxLogFileCount)
                        {
                            //delete some old file
                            foreach (FileSystemInfo info in messageFileInfoArray)
                            {
                                // The current file is skipped because it is about to be renamed,
                                // not deleted.
                                if (info.FullName == logFileInfo.FullName)
                                    continue;

                                //set the oldest file
                                if (info.LastWriteTime < oldestFileCreation)
                                {
                                    oldestMessageFileInfo = info;
                                    oldestFileCreation = info.LastWriteTime;
                                }
                            }

                            
                            //delete the old
                            if (oldestMessageFileInfo != null)
                            {
                                oldestMessageFileInfo.Delete();
                                --fileCount;
                            } //else cannot delete the current log file
                        }

                        //move the current file
                        if (fileCount < maxLogFileCount)
                        {
                            // Looks for the first free numbered name by inserting the number
                            // before the dot: Profiler.log becomes Profiler1.log, then
                            // Profiler2.log and so on.
                            int renumber = 1;
                            bool success = false;
                            while (!success)
                            {
                                try
                                {
                                    string logMoveFileName = Path.Combine(logFolder, LogSupport.logFileName.Replace(".", renumber.ToString(CultureInfo.InvariantCulture) + "."));

                                    if (!File.Exists(logMoveFileName))
                                    {
                                        // After the move, the append below starts a fresh
                                        // Profiler.log.
                                        File.Move (logFilePath, logMoveFileName);
                                        success = true;
                                    }
                                    else
                                    {
                                        ++renumber;
                                    }
                                }
                                catch (IOException)
                                {
                                    // A move that fails with an IOException moves on to the next
                                    // number only if that name was taken; otherwise rotation stops.
                                    if (!File.Exists(Path.Combine(logFolder, LogSupport.logFileName.Replace(".", renumber.ToString(CultureInfo.InvariantCulture) + "."))))
                                        break;
                                    ++renumber;
                                }
                            }
                        }


                    }
                }

                

                //get the formatted Event Logging message
                string FormattedMessage = FormatLogMessage(time, severity, Environment.MachineName, source, module, process,
                                            processID, threadID, tickCount, message);

                //open the file, append if it already exists
                using (StreamWriter writer = new StreamWriter(new FileStream(logFilePath, 
                      FileMode.Append, FileAccess.Write, FileShare.Read), System.Text.Encoding.UTF8))
                {
                    //write the logged message into the file
                    writer.WriteLine(FormattedMessage);
                }


            }
            catch (Exception e)
            {
                //swollow all exceptions because we do not want to crash the customers app
                Trace.Write(e.ToString ());
            }
            finally
            {
                //release the mutex if we got ownership
                if (mutexGotOwnership)
                    logMessageMutex.ReleaseMutex();
            }

        }

        /// <summary>
        /// Builds one line of the form &lt;event date=... severity=...&gt;; attribute values are
        /// HTML-encoded, while the message goes unencoded inside CDATA.
        /// </summary>
        private static string FormatLogMessage(DateTime time, int severity, string hostName, string source,
                                               string module, string process, int processID, int threadID,
                                               int tickCount, string message)
        {
            string format =
                    "<event date=\"{0}\" severity=\"{1}\" hostName=\"{2}\" source=\"{3}\" module=\"{4}\" process=\"{5}\" pid=\"{6}\" thread=\"{7}\" tickCount=\"{8}\"><![CDATA[{9}]]></event>";
                

            // The date shows month abbreviation, day and time with no year, plus a fixed +00:00
            // offset that matches the UTC time Write passes in.
            return String.Format(format,
                HttpUtility.HtmlEncode(time.ToString("MMM dd HH':'mm':'ss +00:00", CultureInfo.InvariantCulture)),
                severity.ToString(), HttpUtility.HtmlEncode(Environment.MachineName),
                HttpUtility.HtmlEncode(source), HttpUtility.HtmlEncode(module), HttpUtility.HtmlEncode(process),
                processID,  threadID, tickCount, message);
        }

		#endregion


        /// <summary>
        /// Snapshot of one Write call's values, taken on the calling thread and written later by
        /// the flush thread.
        /// </summary>
        private class QueuedLogMessage
        {
            private int severity;
            private string source;
            private string module;
            private string process;
            private int processID;
            private int threadID;
            private string message;
            private DateTime time;
            private int tickCount;

            public QueuedLogMessage(int severity, string source, string module, string process, int processID, int threadID,
                                   string message, DateTime time, int tickCount)
            {
                this.severity = severity;
                this.source = source;
                this.module = module;
                this.process = process;
                this.processID = processID;
                this.threadID = threadID;
                this.message = message;
                this.time = time;
                this.tickCount = tickCount;
            }


            /// <summary>
            /// Runs on the single flush thread one message at a time, so the writes from one
            /// process keep queue order.
            /// </summary>
            public void Execute()
            {
                LogMessage(severity, source, module, process, processID, threadID, message, time, tickCount);
            }

        }



    }
}
