/*
 * Records process crashes and reports them. The obsolete part keeps run status and crash details
 * in the machine registry through one shared static Storage, written under a subkey per crash
 * source. The onStart, onShutdownStart and onShutdownFinished hooks set that status.
 * HandleUnexpectedException runs a dump utility through CrashDump and stores the crash details. On
 * a later run checkIfCrashedAndSendNSE sends those details as an event and clears the crash time.
 * The current part subscribes OnUnhandledException, which calls CreateCrashDump to start the
 * utility from the install directory and wait for it, then writes the exception to the event log;
 * failures are logged there, not thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

namespace Brareza.DotNetLib
{
    [Obsolete("Not in use since 7.5 SP1. Please use the type UnhandledExceptionPatcher instead of this one, it will hook all unhandled exceptions excluding stack overflow.")]
    public class CrashDetection
    {
        /// <summary>
        /// The integer value of each member is what Status stores in the registry and what indexes
        /// STATUS_VALUES, so members must keep their order (0, 1, 2) and stay in step with that
        /// array.
        /// </summary>
        [Obsolete("Not in use since 7.5 SP1.")]
        #region old
        public enum RunStatus
        {
            eRunning,
            eShuttingDown,
            eStopped
        }

        /// <summary>
        /// One shared instance; every Storage property goes straight to the registry on each
        /// access, so nothing is cached between calls.
        /// </summary>
        [Obsolete("Not in use since 7.5 SP1.")]
        public static Storage Store
        {
            get { return _store; }
        }

        [Obsolete("Not in use since 7.5 SP1.")]
        static Storage _store = new Storage();

        /// <summary>
        /// Indexed by the RunStatus integer, e.g. eShuttingDown (1) gives "Stopping"; a new enum
        /// member needs an entry here or getRunStatusString throws IndexOutOfRangeException.
        /// </summary>
        [Obsolete("Not in use since 7.5 SP1.")]
        static readonly string[] STATUS_VALUES = new string[] { "Running", "Stopping", "Stopped" };

        [Obsolete("Not in use since 7.5 SP1.")]
        public static string getRunStatusString(RunStatus s)
        {
            return STATUS_VALUES[(int)s];
        }

        /// <summary>
        /// Each property reads or writes one registry value under KeyRoot. Failures are caught in
        /// the private helpers, so getters fall back to defaults and setters silently do nothing.
        /// </summary>
        [Obsolete("Not in use since 7.5 SP1.")]
        public class Storage
        {

            const string strBaseRegistryKey = @"SOFTWARE\Brareza\Brareza Agent\CrashDetection";
            /// <summary>
            /// The field is assigned before CrashSource is written, because KeyRoot is built from
            /// DefaultKey; reversing the two lines would write the source name under the previous
            /// subkey.
            /// </summary>
            public string DefaultKey
            {
                get { return _strDefaultKey; }
                set
                {
                    _strDefaultKey = value;
                    CrashSource = value;
                }
            }

            /// <summary>
            /// Until DefaultKey is set, all values go to this subkey, and CrashSource is not
            /// written for it because the setter has not run.
            /// </summary>
            string _strDefaultKey = "Task Server";

            protected string KeyRoot
            {
                get
                {
                    // With the default key this gives SOFTWARE\Brareza\Brareza
                    // Agent\CrashDetection\Task Server, so each source keeps its own values.
                    return Path.Combine(strBaseRegistryKey, DefaultKey);
                }
            }

            /// <summary>
            /// True for eRunning or eShuttingDown, i.e. the last run never reached
            /// onShutdownFinished. Because a missing status reads as 0 (eRunning), this is also
            /// true when nothing was ever stored.
            /// </summary>
            public bool HasCrashed
            {
                get
                {
                    return Status != RunStatus.eStopped;
                }
            }

            /// <summary>
            /// Returns empty when the key cannot be opened or the read throws (for instance a
            /// non-string value), but null when the key exists and the value does not, since the
            /// cast of a null result succeeds.
            /// </summary>
            private string ReadRegistryString(string value)
            {
                string strValue = String.Empty;

                try
                {
                    RegistryKey mainKey = Registry.LocalMachine.OpenSubKey(KeyRoot);
                    if (mainKey != null)
                    {
                        strValue = (string)mainKey.GetValue(value);
                    }
                }
                catch (Exception) { }

                return strValue;
            }

            /// <summary>
            /// The out value is 0 in every case where no integer is read, and the callers in this
            /// class ignore the return flag and use that value.
            /// </summary>
            private bool ReadRegistryInt(string valueName, out int value)
            {
                int? storedValue = 0;
                bool retrievedValue = false;
                value = 0;

                try
                {
                    RegistryKey mainKey = Registry.LocalMachine.OpenSubKey(KeyRoot);
                    if (mainKey != null)
                    {
                        storedValue = (int?)mainKey.GetValue(valueName);
                    }
                }
                catch (Exception) { }

                if (storedValue != null)
                {
                    value = storedValue.Value;
                    retrievedValue = true;
                }

                return retrievedValue;
            }

            /// <summary>
            /// CreateSubKey opens or creates the whole KeyRoot path; if opening, creating or
            /// writing throws (for example without rights to the machine hive), the method returns
            /// false.
            /// </summary>
            private bool WriteRegistryInt(string valueName, int value)
            {
                bool worked = false;
                try
                {
                    RegistryKey mainKey = Registry.LocalMachine.CreateSubKey(KeyRoot);
                    mainKey.SetValue(valueName, value);
                    worked = true;
                }
                catch (Exception) { }

                return worked;
            }

            private bool WriteRegistryString(string valueName, string value)
            {
                bool worked = false;
                try
                {
                    RegistryKey mainKey = Registry.LocalMachine.CreateSubKey(KeyRoot);
                    mainKey.SetValue(valueName, value);
                    worked = true;
                }
                catch (Exception) { }

                return worked;
            }


            /// <summary>
            /// Registry value names; all are stored under KeyRoot, so each DefaultKey has its own
            /// set.
            /// </summary>
            const string CRASH_DETECTION_VALUE = "RunningState";
            const string CRASH_TRACK_SHUTDOWN_VALUE = "TrackCrashOnShutdown";
            const string CRASH_TIME_VALUE = "LastCrashTime";
            const string CRASH_FILE_VALUE = "ExeOrDLLName";
            const string CRASH_LOCATION_VALUE = "CrashLocation";
            const string CRASH_SOURCE_VALUE = "CrashSource";
            const string CRASH_DUMPFILE_VALUE = "DumpFile";
            const string CRASH_PROCESS_VALUE = "Process";


            /// <summary>
            /// Enum.IsDefined keeps out stored numbers outside the enum, e.g. a stored 7 reads as
            /// eStopped, while a missing value reads as 0 and so as eRunning.
            /// </summary>
            public RunStatus Status
            {
                get
                {
                    int nValue;
                    RunStatus eCurrent = RunStatus.eStopped;

                    ReadRegistryInt(CRASH_DETECTION_VALUE, out nValue);

                    if (Enum.IsDefined(typeof(RunStatus), nValue))
                    {
                        eCurrent = (RunStatus)nValue;
                    }

                    return eCurrent;
                }

                set
                {
                    WriteRegistryInt(CRASH_DETECTION_VALUE, (int)value);
                }
            }

            /// <summary>
            /// Stored as 1 or 0; any nonzero stored number reads as true, a missing value as false.
            /// </summary>
            public bool IgnoreCrashOnShutdown
            {
                get
                {
                    int nValue;
                    ReadRegistryInt(CRASH_TRACK_SHUTDOWN_VALUE, out nValue);
                    return nValue != 0;
                }

                set
                {
                    WriteRegistryInt(CRASH_TRACK_SHUTDOWN_VALUE, value ? 1 : 0);
                }
            }

            /// <summary>
            /// Empty, missing or unparsable text gives DateTime.MinValue, which the check in
            /// checkIfCrashedAndSendNSE uses as "no crash recorded". The setter writes text with no
            /// zone, so the value reads back with Unspecified kind.
            /// </summary>
            public DateTime CrashTime
            {
                get
                {
                    DateTime time = DateTime.MinValue;
                    try
                    {
                        string timeString = ReadRegistryString(CRASH_TIME_VALUE);
                        if (!String.IsNullOrEmpty(timeString))
                        {
                            time = DateTime.Parse(timeString);
                        }
                    }
                    catch (Exception) { }

                    return time;
                }

                set
                {
                    string timeString;
                    if (DateTimeKind.Utc == value.Kind)
                    {
                        timeString = value.ToString("yyyy-MM-dd HH:mm:ss ");
                    }
                    else
                    {
                        timeString = value.ToString("yyyy-MM-dd HH:mm:ss ");
                    }

                    WriteRegistryString(CRASH_TIME_VALUE, timeString);
                }
            }

            /// <summary>
            /// The setter lower-cases the name, so a null value throws NullReferenceException
            /// before any registry write.
            /// </summary>
            public string CrashFile
            {
                get
                {
                    return ReadRegistryString(CRASH_FILE_VALUE);
                }

                set
                {
                    WriteRegistryString(CRASH_FILE_VALUE, value.ToLower());
                }
            }

            public string CrashLocation
            {
                get
                {
                    return ReadRegistryString(CRASH_LOCATION_VALUE);
                }

                set
                {
                    WriteRegistryString(CRASH_LOCATION_VALUE, value);
                }
            }

            /// <summary>
            /// Also written by the DefaultKey setter, so it normally holds the current subkey name.
            /// </summary>
            public string CrashSource
            {
                get
                {
                    return ReadRegistryString(CRASH_SOURCE_VALUE);
                }

                set
                {
                    WriteRegistryString(CRASH_SOURCE_VALUE, value);
                }
            }

            public string CrashDumpLocation
            {
                get
                {
                    return ReadRegistryString(CRASH_DUMPFILE_VALUE);
                }

                set
                {
                    WriteRegistryString(CRASH_DUMPFILE_VALUE, value);
                }
            }

            public string CrashProcess
            {
                get
                {
                    return ReadRegistryString(CRASH_PROCESS_VALUE);
                }

                set
                {
                    WriteRegistryString(CRASH_PROCESS_VALUE, value);
                }
            }
        }

        /// <summary>
        /// Each call adds the handler again, so two calls make it run twice per exception.
        /// </summary>
        [Obsolete("Not in use since 7.5 SP1.")]
        public static void SetupUnhandledExceptionHandler(UnhandledExceptionEventHandler handler)
        {
            AppDomain.CurrentDomain.UnhandledException += handler;
        }

        /// <summary>
        /// The time is taken before the dump because the utility may run for a while. The dump runs
        /// before NewestExistingDumpFileName is read, so the lookup can see the file just written.
        /// If any step throws, the Store writes after it are skipped and the error goes to the
        /// event log under the process name.
        /// </summary>
        [Obsolete("Not in use since 7.5 SP1.Please, use the method CrashDetection.CreateCrashDump() instead.")]
        public static void HandleUnexpectedException(Exception e)
        {
            try
            {
                DateTime crashTime = DateTime.UtcNow;
                string processName = Process.GetCurrentProcess().ProcessName;
                CrashDump dump = new CrashDump(processName + ".exe");
                dump.GenerateCrashDump();

                Store.CrashProcess = processName;
                Store.CrashTime = crashTime;
                Store.CrashDumpLocation = dump.NewestExistingDumpFileName;
                Store.CrashLocation = e.Message + "\n" + e.StackTrace;
                Store.CrashFile = Assembly.GetExecutingAssembly().ManifestModule.Name;
            }
            catch (Exception ex)
            {
                try
                {
                    EventLog.WriteEntry(Process.GetCurrentProcess().ProcessName, ex.ToString(), EventLogEntryType.Error);
                }
                catch
                {
                }
            }
        }

        [Obsolete("Not in use since 7.5 SP1.")]
        public static bool checkIfCrashedAndSendNSE()
        {
            bool sent = false;
            try
            {
                // Both parts are needed because a missing status reads as eRunning; the crash
                // time, set only by HandleUnexpectedException, shows a crash was actually
                // recorded.
                if (Store.HasCrashed && Store.CrashTime != DateTime.MinValue)
                {
                    // Both sides are UTC when the time came from HandleUnexpectedException, so
                    // this is the elapsed time between the crash and this check.
                    TimeSpan diff = DateTime.UtcNow - Store.CrashTime;
                    sent = sendCrashNSE(Store.CrashTime, Store.Status, Store.CrashLocation, Store.CrashFile, Store.CrashSource,
                        Store.CrashDumpLocation, diff, Store.CrashProcess);
                }
                else
                {
                    Store.CrashTime = DateTime.MinValue;
                }
            }
            catch (Exception)
            {
            }

            return sent;
        }

        /// <summary>
        /// Builds one row with eight fields in a fixed order that the receiver of the data block
        /// depends on. Whether or not a row was added, the crash time is cleared afterwards so the
        /// same crash is not sent again; if a call throws first, the time stays and the next check
        /// tries again.
        /// </summary>
        [Obsolete("Not in use since 7.5 SP1.")]
        public static bool sendCrashNSE(DateTime time, RunStatus s, string location, string file, string source, string dumpFile, TimeSpan duration, string processName)
        {
            bool sent = false;
            AeXNSEvent.IAeXNSEvent nse = new AeXNSEvent.AeXNSEventClass();
            if (nse != null)
            {
                nse.To = "{1592B913-72F3-4c36-91D2-D4EDA21D2F96}"; // ASA
                AeXNSEvent.IAeXNSEventResource defRes = nse.DefaultResource;
                AeXNSEvent.IAeXNSEventDataBlock dataBlock = nse.AddDataBlock("{BB49715B-C9FC-4520-A02D-24BEDDA2737E}", defRes);
                if (dataBlock != null)
                {
                    AeXNSEvent.IAeXNSEventDataRow row = dataBlock.AddRow(AeXNSEvent.RowMode.ROW_MODE_AUTO);
                    if (row != null)
                    {
                        row.AddField(time.ToString("yyyy-MM-dd HH:mm:ss")); // crash time
                        row.AddField(getRunStatusString(s)); // run state
                        row.AddField(location); // crash location ( or module )
                        row.AddField(file); // crash file
                        row.AddField(source); // crash source process
                        row.AddField(dumpFile); // crash dump file location
                        // Truncated, not rounded: 90.7 seconds becomes 90.
                        row.AddField((int)duration.TotalSeconds); // runtime in seconds
                        row.AddField(processName); // process crashing

                        string xml = nse.Xml;

                        nse.SendQueued("default");
                        sent = true;
                    }
                }
            }

            Store.CrashTime = DateTime.MinValue;

            return sent;
        }

        /// <summary>
        /// Together with the two shutdown hooks this forms the sequence eRunning, eShuttingDown,
        /// eStopped; only eStopped makes HasCrashed false, so a process that ends between shutdown
        /// start and finish still counts as crashed.
        /// </summary>
        [Obsolete("Not in use since 7.5 SP1.")]
        public static void onStart()
        {
            try
            {
                Store.Status = RunStatus.eRunning;
            }
            catch (Exception)
            {
            }
        }

        [Obsolete("Not in use since 7.5 SP1.")]
        public static void onShutdownStart()
        {
            try
            {
                Store.Status = RunStatus.eShuttingDown;
            }
            catch (Exception)
            {
            }
        }

        [Obsolete("Not in use since 7.5 SP1.")]
        public static void onShutdownFinished()
        {
            try
            {
                Store.Status = RunStatus.eStopped;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region new
        /// <summary>
        /// Registers the agent's crash detection to catch unhandled excpetions.
        /// </summary>
        public static void SetupUnhandledExceptionHandler()
        {
            // Each call subscribes another delegate, so repeated calls make the dump run more than
            // once.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
        }

        /// <summary>
        /// Called when an unhandled exception occurs in the current app domain.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The dump comes first so it is taken while the failing state is still current;
            // CreateCrashDump handles its own errors, so the event log entry below still runs.
            CreateCrashDump();
            try
            {
                // Errors here are swallowed because the process is already ending and nothing can
                // handle them.
                EventLog.WriteEntry(Process.GetCurrentProcess().ProcessName, e.ExceptionObject.ToString(), EventLogEntryType.Error);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Creates a memory dump of the current process. Should never throw an exception as the method
        /// always gets called when a fatal error occur.</summary>
        public static void CreateCrashDump()
        {
            try
            {
                // A missing key or InstallDir value is thrown on purpose so it reaches the single
                // event-log path in the catch below.
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\Brareza Agent");
                if (registryKey == null)
                {
                    throw new Exception("Unable to dump crash. Failed to get path of the utility " +
                        "\"BrireRenAgentUtil.exe\". The registry key \"HKEY_LOCAL_MACHINE\\Software\\Brareza\\Brareza " +
                        "Agent\" does not exist.");
                }

                var installDir = (string) registryKey.GetValue("InstallDir");
                if (installDir == null)
                {
                    throw new Exception("Unable to dump crash. Failed to get path of the utility " +
                    "\"BrireRenAgentUtil.exe\". The registry key \"HKEY_LOCAL_MACHINE\\Software\\Brareza\\Brareza " +
                    "Agent\" does not have the value \"InstallDir\".");
                }

                string path = Path.Combine(installDir, "BrireRenAgentUtil.exe");
                // Builds e.g. "/dumppid:4120,88,1A2B,1,0" for process 4120, native thread 88 and
                // exception pointer 0x1A2B in hex; the pointer is zero when no exception is being
                // handled on this thread.
                string args = "/dumppid:" + Process.GetCurrentProcess().Id + ',' + GetCurrentThreadId() + ',' +
                              Marshal.GetExceptionPointers().ToString("X") + ",1,0";
                // Process.Start returns null when no new process was started, which is turned into
                // an exception so it gets logged.
                var dump = Process.Start(path, args);
                if (dump == null)
                {
                    throw new Exception("Filed to dump crash. The utility \"" + path + "\" has not been started.");
                }

                // Waits with no timeout so the dump finishes before the handler returns and the
                // runtime ends the process.
                dump.WaitForExit();
            }
            catch (Exception ex)
            {
                try
                {
                    EventLog.WriteEntry(Process.GetCurrentProcess().ProcessName, ex.ToString(), EventLogEntryType.Error);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Gives the native OS thread id, not the managed thread id, which is what the dump
        /// arguments pass.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        private static extern int GetCurrentThreadId();

        /// <summary>
        /// Resolves the utility path lazily, runs it with /dumpagent:&lt;process name&gt;, and
        /// finds the newest file in the dump folder.
        /// </summary>
        [Obsolete("Not in use since 7.5 SP1.")]
        public class CrashDump
        {
            [DllImport("shell32.dll", EntryPoint = "SHGetFolderPath")]
            private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, UInt32 dwFlags, [Out]StringBuilder pszPath);

            string _strBrireRenAgentUtilPath = string.Empty;
            string _strProcessName = String.Empty;

            public CrashDump(String processName)
            {
                _strProcessName = processName;
            }

            /// <summary>
            /// The path is cached once found. If the key or InstallDir is missing, the resulting
            /// exception is caught and the path stays empty, so the lookup is tried again on the
            /// next access.
            /// </summary>
            public string BrireRenAgentUtilPath
            {
                get
                {
                    if (string.IsNullOrEmpty(_strBrireRenAgentUtilPath))
                        try
                    {
                        RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Brareza\\Brareza Agent");
                        string value = key.GetValue("InstallDir") as string;
                        _strBrireRenAgentUtilPath = Path.Combine(value, "BrireRenAgentUtil.exe");
                    }
                    catch (Exception)
                    {
                    }
                    return _strBrireRenAgentUtilPath;
                }
            }

            /// <summary>
            /// Does nothing when the path is empty. Start errors are not caught here;
            /// HandleUnexpectedException catches them. UseShellExecute is false so the file is
            /// started directly, and the call blocks until the utility exits.
            /// </summary>
            public void GenerateCrashDump()
            {
                if (!String.IsNullOrEmpty(BrireRenAgentUtilPath))
                {
                    Process p = new Process();
                    p.StartInfo.FileName = BrireRenAgentUtilPath;
                    p.StartInfo.Arguments = string.Format("/dumpagent:{0}", _strProcessName);
                    p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p.StartInfo.UseShellExecute = false;
                    p.Start();
                    p.WaitForExit();
                }
            }

            /// <summary>
            /// A configured dumpStorageFolder wins. Otherwise the fixed fallback is replaced by a
            /// special folder chosen by OS major version, and kept when SHGetFolderPath returns
            /// nonzero. The registry is read again on every access.
            /// </summary>
            public string DumpFileFolder
            {
                get
                {
                    string folderName = string.Empty;
                    RegistryKey mainKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza\Brareza Agent\Diagnostics");
                    if (mainKey != null)
                    {
                        folderName = (string)mainKey.GetValue("dumpStorageFolder");
                    }

                    if (string.IsNullOrEmpty(folderName))
                    {
                        folderName = @"c:\_AgentCrashDumps";

                        StringBuilder programDataPath = new StringBuilder(260/*MAX_PATH*/);
                        Version OSVersion = System.Environment.OSVersion.Version;
                        if (OSVersion.Major >= 6)
                        {
                            if (SHGetFolderPath(IntPtr.Zero, 35/*CSIDL_COMMON_APPDATA*/, IntPtr.Zero, 0, programDataPath) == 0)
                            {
                                // We are running on Vista or Win7
                                folderName = Path.Combine(programDataPath.ToString(), @"Alvovio\Alvovio Agent\CrashDumps");
                            }
                        }
                        else if (SHGetFolderPath(IntPtr.Zero, 46/*CSIDL_COMMON_DOCUMENTS*/, IntPtr.Zero, 0, programDataPath) == 0)
                        {
                            // We are running on XP or Win2k3
                            folderName = Path.Combine(programDataPath.ToString(), @"Brareza\Brareza Agent\CrashDumps");
                        }
                    }

                    return folderName;
                }
            }

            /// <summary>
            /// Chooses by LastWriteTime among all files in the folder, whatever their extension,
            /// and returns empty when the folder is missing or empty.
            /// </summary>
            public string NewestExistingDumpFileName
            {
                get
                {
                    if (Directory.Exists(DumpFileFolder))
                    {
                        DirectoryInfo dumpFolder = new DirectoryInfo(DumpFileFolder);
                        FileInfo[] files = dumpFolder.GetFiles();
                        if (files.Length > 0)
                        {
                            return files.OrderByDescending(f => f.LastWriteTime).First().FullName;
                        }
                    }

                    return string.Empty;
                }
            }
        }

        #endregion
    }
}
