using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Brareza.DotNetLib.Logging;
using Brareza.Profiling.Threading;

namespace Brareza.DotNetLib.Threading
{
    public static class OperatingLimits
    {
        /// <summary>
        /// The timer fires every two seconds, while the registry limit is only re-read about every
        /// sixty, so most ticks only refresh counters.
        /// </summary>
        private const int UpdatePeriodSeconds = 2;
        private const int ReloadRegistrySeconds = 60;
        private static readonly object SyncRoot = new object();

        private static Timer _updateTimer;
        private static DateTime _lastReloadTime = DateTime.UtcNow;
        private static readonly TimeSpan ReloadThreshold = TimeSpan.FromSeconds(ReloadRegistrySeconds);
        private static volatile bool _isUpdating;
        private static long _updateMisses;

        /// <summary>
        /// Starting monitoring here means the first touch of any member warms the counters and
        /// starts the timer.
        /// </summary>
        static OperatingLimits()
        {
            Initialize();
        }

        /// <summary>
        /// Initializes the operating limit environment.
        /// </summary>
        public static void Initialize()
        {
            // Ensure we didnt just catch the timer already initialized in another thread.
            if (null != _updateTimer)
            {
                return;
            }
           
            // only initialize the lock once, if we need to.
            lock (SyncRoot)
            {
                // Second check under the lock: another thread may have created the timer between
                // the unlocked check and taking the lock.
                if (null != _updateTimer)
                {
                    return;
                }

                // The warm-up call runs inside the lock, so concurrent callers wait until cached
                // values exist; a failure is swallowed and the timer is still created in finally.
                try
                {
                    // force the initial update to occur now to warm the cached values
                    // as well as the performance counters
                    UpdateTimerCallback(null);
                }
                catch
                {
                }
                finally
                {
                    // now register the callback from the timer
                    _updateTimer = new Timer(UpdateTimerCallback, null, 
                        TimeSpan.FromSeconds(UpdatePeriodSeconds), TimeSpan.FromSeconds(UpdatePeriodSeconds));
                }
            }

        }
       
        internal static long UpdateMisses
        {
            get
            {
                return Interlocked.Read(ref _updateMisses);
            }
        }

        private static void UpdateTimerCallback(object state)
        {
            try
            {
                // Skips a tick while a previous one is still running, so slow counter reads never
                // overlap; each skip is counted in UpdateMisses.
                if (_isUpdating)
                {
                    Interlocked.Increment(ref _updateMisses);
                    return;
                }

                // The flag check and set are not atomic, so two ticks can rarely both pass; the
                // flag only limits overlap.
                _isUpdating = true;

                try
                {
                    // first update the performance counters
                    SystemPerformance.Update();
                    ProcessPerformance.Update();

                    // now check if we need to reload the operating limit registry
                    // settings.  We use 60 seconds elapsed time since the last
                    // time we reloaded them the next time we see the timer pop.                    
                    if (DateTime.UtcNow - _lastReloadTime > ReloadThreshold)
                    {
                        // Clearing the cache under SyncRoot keeps it from racing the getter, which
                        // fills it under the same lock; the next read then reloads the registry
                        // value.
                        lock (SyncRoot)
                        {
                            _statusProcessingMemoryLimit = null;
                            _lastReloadTime = DateTime.UtcNow;
                        }
                    }
                }
                finally
                {
                    _isUpdating = false;
                }
             }
            catch
            {
            }
        }

        /// <summary>
        /// Null means not loaded yet; -1 means no limit; a positive value is the limit in bytes.
        /// </summary>
        private static long? _statusProcessingMemoryLimit;

        /// <summary>
        /// Gets the statussending processing memory limit in bytes that
        ///  we use to decide how many statussending resourcess
        /// might be held in memory.
        /// </summary>
        public static long StatusProcessingMemoryLimit
        {
            get
            {
                // Fast path without the lock; the value is only re-read every sixty seconds, when
                // the timer clears it. The timer may clear it at any time, so it is read once.
                long? limit = _statusProcessingMemoryLimit;
                if(null != limit)
                {
                    return limit.Value;
                }

                lock (SyncRoot)
                {
                    if (null != _statusProcessingMemoryLimit)
                    {
                        return _statusProcessingMemoryLimit.Value;
                    }

                    try
                    {
                        // The registry holds the limit in megabytes as an int; a missing value
                        // reads as -1.
                        long value = RegistryHelper.ReadValue<int>(
                                @"SOFTWARE\Brareza\eXpress\TaskManagement",
                                "statusProcessingMemoryLimit", -1);
                        // Zero or negative means no limit. Example: 512 becomes 512 * 1048576 =
                        // 536870912 bytes; the long operand keeps large values from overflowing
                        // int.
                        _statusProcessingMemoryLimit = (0 < value ? 1024*1024*value : -1);
                    }
                    catch
                    {
                        // A read failure is treated as no limit rather than failing the caller.
                        _statusProcessingMemoryLimit = -1;
                    }

                    limit = _statusProcessingMemoryLimit;
                }

                // Logged on every read with a positive limit when tracing is on, not only when it
                // is loaded.
                if (0 < limit.Value && 0 < LogHelper.Caching && SellarixLog.IsTrace)
                {
                    SellarixLog.ReportProfile("Operating limit loaded: [statusProcessingMemoryLimit]="
                               + FormatOps.FormatMemorySize(limit.Value, 0), new object[0]);
                }

                return limit.Value;
            }
        }

        /// <summary>
        /// Human readable text for the status processing memory limit 
        /// or &lt;no limit&gt; if it is not available.
        /// </summary>
        public static string StatusProcessingMemoryLimitText
        {
            get
            {
                long limit = StatusProcessingMemoryLimit;

                // Zero and -1 both mean no limit was set, so no size is formatted.
                if (0 >= limit)
                {
                    return "<no limit>";
                }

                return FormatOps.FormatMemorySize(limit, 0);
            }
        }

        /// <summary>
        /// Gets a value indicating whether we are over the status processing memory limit.
        /// </summary>
        public static bool IsOverStatusProcessingMemoryLimit
        {
            get
            {
                long limit = StatusProcessingMemoryLimit;
                if (0 >= limit)
                {
                    // Without a limit, callers never hold back.
                    return false;
                }

                // Compares against the process memory figure cached by the last timer tick, so it
                // can lag by up to about two seconds.
                return ProcessPerformance.MemoryUsed >= limit;
            }
        }

        /// <summary>
        /// The current number of bytes of memory this process is using
        /// right now as returned by the performance monitor.
        /// </summary>
        public static long ProcessMemoryUsed
        {
            get
            {
                return ProcessPerformance.MemoryUsed;
            }
        }

        /// <summary>
        /// The current number of bytes of memory this process is using
        /// right now as returned by the performance monitor as human readable text.
        /// </summary>
        public static string ProcessMemoryUsedText
        {
            get
            {
                return FormatOps.FormatMemorySize(ProcessPerformance.MemoryUsed, 0);
            }
        }

        /// <summary>
        /// The current number of bytes of memory this machine is using
        /// right now as returned by the performance monitor.
        /// </summary>
        public static long SystemMemoryUsed
        {
            get
            {
                return SystemPerformance.MemoryUsed;
            }
        }

        /// <summary>
        /// The current number of bytes of memory this machine is using
        /// right now as returned by the performance monitor as human
        /// readable text.
        /// </summary>
        public static string SystemMemoryUsedText
        {
            get
            {
                return FormatOps.FormatMemorySize(SystemPerformance.MemoryUsed, 0);
            }
        }
   }
}
