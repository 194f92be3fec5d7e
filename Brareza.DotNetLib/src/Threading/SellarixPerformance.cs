/*
 * Coordinates shutdown across the process and caches facts about the process. One ManualResetEvent
 * is set once IsShuttingDown turns true. That event is taken by reflection from a profiling type
 * when that type loads, and created otherwise. Sleep and the WaitHandle helpers return early once
 * the flag or the event is set. Shutdown sets the flag, then runs registered subscribers under the
 * list's lock, while process exit and domain unload only set the flag. The class also reads the
 * current user name and runs rate-limited garbage collections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Brareza.DotNetLib.Logging;

namespace Brareza.DotNetLib.Threading
{
    [Guid("148AD45D-7D26-4ada-8364-1D6C4813C564")]
    public static class SellarixPerformance
    {
        private const string ProfilingPerformanceType = "Brareza.Profiling.Threading.ProfilingPerformance, Brareza";
        /// <summary>
        /// Registered shutdown callbacks, also used as the lock object for every access, including
        /// the iteration in Shutdown.
        /// </summary>
        private static readonly System.Collections.Generic.List<ShutdownAction> ShutdownSubscribers = new System.Collections.Generic.List<ShutdownAction>(4);
        public static readonly ManualResetEvent ShutdownEvent;
        private static volatile bool _shuttingDown;
        /// <summary>
        /// Set when the type initializes, so the first collection can happen only five minutes
        /// after that.
        /// </summary>
        private static DateTime _lastGarbageCollectTime = DateTime.UtcNow;
        private static readonly object GarbageCollectRoot = new object();
        public delegate void ShutdownAction();

        /// <summary>
        /// Duplicates are ignored because Contains compares delegates by target and method, so the
        /// same handler registered twice runs once.
        /// </summary>
        public static void SubscribeForShutdown(ShutdownAction fu)
        {
            lock (ShutdownSubscribers)
                if (!ShutdownSubscribers.Contains(fu))
                    ShutdownSubscribers.Add(fu);
        }

        /// <summary>
        /// Removing a delegate that was never registered does nothing.
        /// </summary>
        public static void UnSubscribeForShutdown(ShutdownAction fu)
        {
            lock (ShutdownSubscribers)
                ShutdownSubscribers.Remove(fu);
        }

        /// <summary>
        /// An early return inside the try still runs the finally block. So the event always exists
        /// and the exit and unload handlers are always attached, whether or not the profiling type
        /// loads.
        /// </summary>
        static SellarixPerformance()
        {
            try
            {
                // Passing false makes a missing type come back as null instead of throwing.
                Type type = Type.GetType(ProfilingPerformanceType, false);
                if (type == null)
                    return;
                PropertyInfo prop = type.GetProperty("ShutdownEvent", BindingFlags.Static | BindingFlags.Public);
                if (prop != null)
                    ShutdownEvent = prop.GetValue(null, null) as ManualResetEvent;
            }
            catch
            {
            }
            finally
            {
                if (ShutdownEvent == null)
                    ShutdownEvent = new ManualResetEvent(false);

                AppDomain.CurrentDomain.ProcessExit += OnShutdown;
                AppDomain.CurrentDomain.DomainUnload += OnShutdown;
            }
        }

        [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern byte GetUserNameEx(
            int format,
            [Out] StringBuilder domainName,
            ref uint domainNameLen);

        /// <summary>
        /// Subscribers run on the calling thread in registration order. Any exception, including a
        /// lock timeout, is swallowed so the caller always returns normally.
        /// </summary>
        public static void Shutdown()
        {
            try
            {
                bool locked = false;
                try
                {
                    // The flag is set before the lock is tried. If the lock is busy for 100 ms,
                    // waiters are still released even though no subscriber runs.
                    IsShuttingDown = true;
                    locked = Monitor.TryEnter(ShutdownSubscribers, 100);

                    if (!locked)
                        return;

                    // Iterating a snapshot lets a subscriber unsubscribe during the callback
                    // without breaking the loop. Monitor is reentrant, so a subscriber on the same
                    // thread can take the lock again.
                    foreach (ShutdownAction fu in ShutdownSubscribers.ToArray())
                    {
                        try
                        {
                            fu();
                        }
                        catch (Exception ex)
                        {
                            // A failing subscriber is reported only when tracing is enabled, and
                            // the remaining subscribers still run.
                            if (SellarixLog.IsTrace)
                                SellarixLog.ReportTrace("Shutdown subscriber failed: " +
                                    (fu.Method.DeclaringType != null ? fu.Method.DeclaringType.FullName + "." : string.Empty) +
                                    fu.Method.Name + "\n" + ex);
                        }
                    }
                }
                finally
                {
		            if (locked)
			            Monitor.Exit(ShutdownSubscribers);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hooked to ProcessExit and DomainUnload. It only raises the flag and event and does not
        /// run subscribers.
        /// </summary>
        private static void OnShutdown(object sender, EventArgs eventArgs)
        {
            try
            {
                IsShuttingDown = true;
            }
            catch
            {
            }
        }

        public static bool IsShuttingDown
        {
            get { return _shuttingDown; }
            // Setting true once sets the event and mirrors the flag to the profiling type. Setting
            // false later clears only the flag and leaves the event signaled, so Sleep still
            // returns early.
            set
            {
                if (_shuttingDown == value)
                    return;
                _shuttingDown = value;
                if (!value)
                    return;
                ShutdownEvent.Set();
                try
                {
                    // Reflection keeps this assembly free of a compile-time dependency on the
                    // profiling type. Any failure there is ignored.
                    Type type = Type.GetType(ProfilingPerformanceType, false);
                    if (type != null)
                    {
                        PropertyInfo prop = type.GetProperty("IsShuttingDown", BindingFlags.Static | BindingFlags.Public);
                        if (prop != null)
                            prop.SetValue(null, true, null);
                    }
                }
                catch
                {
                }
            }
        }

        private static bool? _sellarixHost;
        public static bool InSellarixHost
        {
            get
            {
                if (_sellarixHost != null)
                    return (bool) _sellarixHost;
                // Double-checked lock so ProcessName is compared only once. The comparison is
                // case-insensitive, so a process named "sellarixhost" also matches.
                lock (typeof (SellarixPerformance))
                {
                    if (_sellarixHost != null)
                        return (bool) _sellarixHost;
                    _sellarixHost = string.Compare(ProcessName, "SellarixHost", StringComparison.InvariantCultureIgnoreCase) == 0;
                }

                return (bool) _sellarixHost;
            }
        }
        private static int _currentProcessId;
        public static int ProcessId
        {
            get
            {
                // Zero means not fetched yet. Without a lock, concurrent first calls may each
                // query the process, but they store the same id.
                if (_currentProcessId == 0)
                    _currentProcessId = Process.GetCurrentProcess().Id;
                return _currentProcessId;
            }
        }
        private static string _processName;
        public static string ProcessName
        {
            get
            {
                if (_processName != null)
                    return _processName;
                lock (typeof (SellarixPerformance))
                {
                    if (_processName != null)
                        return _processName;
                    // This value is kept when both the process name and the main module name
                    // cannot be read.
                    string moduleName = "<unknown>";
                    try
                    {
                        using (Process p = Process.GetCurrentProcess())
                        {
                            moduleName = p.ProcessName;
                            // The process id is cached here as a side effect, so ProcessId needs
                            // no further lookup.
                            _currentProcessId = p.Id;
                        }
                    }
                    catch
                    {
                        try
                        {
                            // The fallback strips the extension, so a module name such as
                            // "app.exe" becomes "app".
                            var name = Process.GetCurrentProcess().MainModule.ModuleName;
                            if (name != null)
                                moduleName = Path.GetFileNameWithoutExtension(name);
                        }
                        catch
                        {
                        }
                    }
                    // The barrier comes before publishing the cached value, for readers that test
                    // the field without taking the lock.
                    Thread.MemoryBarrier();
                    _processName = moduleName;
                }

                return _processName;
            }
        }

        private static string _moduleName;
        public static string ModuleName
        {
            get
            {
                if (_moduleName != null)
                    return _moduleName;
                lock (typeof(SellarixPerformance))
                {
                    if (_moduleName != null)
                        return _moduleName;
                    try
                    {
                        Process currentProcess = Process.GetCurrentProcess();
                        string getModuleName = currentProcess.MainModule.ModuleName;
                        if (string.IsNullOrEmpty(getModuleName))
                            getModuleName = Path.GetFileName(currentProcess.MainModule.FileName);

                        Thread.MemoryBarrier();
                        _moduleName = getModuleName;
                        return getModuleName;
                    }
                    catch
                    {
                        // When the process module cannot be read, the name of the module
                        // containing this code is cached instead.
                        String moduleName = MethodInfo.GetCurrentMethod().Module.Name;
                        Thread.MemoryBarrier();
                        _moduleName = moduleName;
                        return moduleName;
                    }
                }
            }
        }

        /// <summary>
        /// One buffer per thread lets CurrentUserName reuse it without locking or allocating on
        /// each call.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _userNameBuffer;

        private static StringBuilder UserNameBuffer
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                return _userNameBuffer ?? (_userNameBuffer = new StringBuilder(1024));
            }
        }

        public static string CurrentUserName
        {
            get
            {
                var buffer = UserNameBuffer;
                // The length is reset and the capacity is passed as the size, so the native call
                // writes into the whole buffer. The returned string is whatever it wrote.
                buffer.Length = 0;
                uint size = (uint)buffer.Capacity;
                GetUserNameEx(2, buffer, ref size);
                return buffer.ToString();
            }
        }

        /// <summary>
        /// Returns true when the full interval passed, and false, or throws when asked, once
        /// shutdown is flagged or the event is set during the wait.
        /// </summary>
        public static bool Sleep(int ms, bool throwOnShutdown = false)
        {
            if (IsShuttingDown || ShutdownEvent.WaitOne(ms, false))
            {
                if (throwOnShutdown)
                    throw new SellarixShutdownException();
                return false;
            }

            return true;
        }

        public static bool Sleep(TimeSpan timeout, bool throwOnShutdown)
        {
            // Fractional milliseconds are truncated, so 1.9 ms becomes 1.
            return Sleep((int) timeout.TotalMilliseconds, throwOnShutdown);
        }

        public static bool WaitOne(this WaitHandle[] waiters, int ms)
        {
            if (IsShuttingDown)
                return true;

            // Returns true when any handle is signaled before the timeout. The exit-context flag
            // is true only for waits over 10 ms or infinite ones: 5 ms passes false and 50 ms
            // passes true.
            return WaitHandle.WaitAny(waiters, ms, ms > 10 || ms == Timeout.Infinite) != WaitHandle.WaitTimeout;
        }

        public static int WaitAny(this WaitHandle[] waiters, int ms, int shutdownIndex)
        {
            // The caller's chosen index stands for shutdown. Otherwise the result is the signaled
            // index or WaitHandle.WaitTimeout.
            if (IsShuttingDown)
                return shutdownIndex;
            return WaitHandle.WaitAny(waiters, ms, ms > 10 || ms == Timeout.Infinite);
        }

        public static string ShutdownSuffix
        {
            // Ends log messages, producing " (shutdown)." instead of "." while shutting down.
            get { return (IsShuttingDown ? " (shutdown)." : "."); }
        }

        public static void PerformGarbageCollect(string loggingSource)
        {
            bool locked = false;
            try
            {
                // The cheap checks run first: no collection while shutting down, when the
                // GarbageCollect setting is zero or less, or within five minutes of the last one.
                if ((IsShuttingDown ||
                     LogHelper.GarbageCollect <= 0 ||
                     (DateTime.UtcNow - _lastGarbageCollectTime).TotalMinutes < 5))
                    return;

                // Waits at most 1 ms for the lock, so a concurrent caller skips instead of
                // queuing. The interval is checked again because another thread may have just
                // collected.
                if (!(locked = Monitor.TryEnter(GarbageCollectRoot, 1)))
                    return;

                DateTime start = DateTime.UtcNow;
                if ((start - _lastGarbageCollectTime).TotalMinutes < 5)
                    return;

                _lastGarbageCollectTime = DateTime.UtcNow;
                // Memory is measured only when profiling. The -1 marker makes the method return
                // after collecting without logging.
                long memoryBefore = SellarixLog.IsProfile ? GC.GetTotalMemory(false) : -1;
                // A setting of 1 requests a default collection, 2 a forced one, and 3 or more a
                // forced one that also waits for finalizers.
                GC.Collect(GC.MaxGeneration, LogHelper.GarbageCollect > 1 ? GCCollectionMode.Forced : GCCollectionMode.Default);
                if (LogHelper.GarbageCollect > 2)
                    GC.WaitForPendingFinalizers();   

                if (memoryBefore <= 0)
                    return;
                long memoryAfter = GC.GetTotalMemory(false);
                // The time is stamped again after collecting, so the next five-minute window
                // starts from the end and the logged duration covers the collection.
                _lastGarbageCollectTime = DateTime.UtcNow;
                SellarixLog.ReportProfileWithSource(loggingSource,
                    "(GC) garbage collect performed: " + FormatOps.FormatMemorySize(memoryBefore, 0) +
                    " => " + FormatOps.FormatMemorySize(memoryAfter, 0) +
                    ", total time=" + (_lastGarbageCollectTime - start));
            }
            catch (Exception)
            {
            }
            finally
            {
                if (locked)
                    Monitor.Exit(GarbageCollectRoot);
            }
        }
    }
}
