using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Brareza.Common.Threading;
using Brareza.Common.Runtime;
using Brareza.Common.Collections.Generic;
using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.Security;
using Brareza.NS.ContextManagement;
using Brareza.NS.PerfCounters;
using static Brareza.NS.Configuration.Core;

namespace Brareza.NS.Threading
{
    /// <summary>
    /// Extends <see cref="BalancedThreadPool"/> with few NS-specific additions, such as database context, settings, impersonation and performance counters.
    /// </summary>
    public class NsBalancedThreadPool : BalancedThreadPool
    {
        private readonly bool _impersonateAsSvc;

        private readonly PerfMonCounters.SlowVector _perfCountQueueSize;
        private readonly PerfMonCounters.DirectProxy _perfCountSpeed;
        private readonly PerfMonCounters.SlowVector _perfCountThreadsCount;
        private readonly Guid _perfCountMessagesProcessed;

        #region Ctors

        #pragma warning disable 1591

        public NsBalancedThreadPool(string name, string baseCoreSetting, bool revertPriorities, bool impersonateAsSvc,
            Guid perfCountSpeed, Guid perfCountQueueSize, Guid perfCountThreadsCount)
            : this(name, baseCoreSetting, revertPriorities, impersonateAsSvc, -1, -1, perfCountSpeed, perfCountQueueSize, perfCountThreadsCount)
        { }

        public NsBalancedThreadPool(string name, string baseCoreSetting, int ecoThreadCount, int ecoThreadCountPerCpu, int maxThreadCount, int maxThreadCountPerCpu, bool revertPriorities, bool impersonateAsSvc, int maxQueueSize, int blockMilliseconds,
            Guid perfCountSpeed, Guid perfCountQueueSize, Guid perfCountThreadsCount)
            : this(name, baseCoreSetting, ecoThreadCount, ecoThreadCountPerCpu, maxThreadCount, maxThreadCountPerCpu, revertPriorities, impersonateAsSvc, maxQueueSize, blockMilliseconds, perfCountSpeed, perfCountQueueSize, perfCountThreadsCount, Guid.Empty)
        { }

        /// <summary>
        /// 50,000,000 ticks is 5 seconds, which limits how often UpdateSettings reads the stored
        /// settings again.
        /// </summary>
        private readonly TimeoutCheck _settingsCheck = new TimeoutCheck(50000000L, true);
        public NsBalancedThreadPool(string name, string baseCoreSetting, int ecoThreadCount, int ecoThreadCountPerCpu, int maxThreadCount, int maxThreadCountPerCpu, bool revertPriorities, bool impersonateAsSvc, int maxQueueSize, int blockMilliseconds,
            Guid perfCountSpeed, Guid perfCountQueueSize, Guid perfCountThreadsCount, Guid perfCountMessagesProcessed)
            : base(name, baseCoreSetting, revertPriorities, ecoThreadCount, ecoThreadCountPerCpu, maxThreadCount, maxThreadCountPerCpu)
        {
            // These values are set after the base constructor has run, so they replace whatever
            // the base constructor set for the queue limit and the block time.
            maxQueueSizeUntilBlock = maxQueueSize;
            queueBlockMilliseconds = blockMilliseconds;

            _impersonateAsSvc = impersonateAsSvc;
            // A Guid.Empty counter id leaves the matching field null, and ReportPerformance and
            // FreeWorkerRequest then skip reporting that counter.
            _perfCountQueueSize = (perfCountQueueSize != Guid.Empty) ? new PerfMonCounters.SlowVector(perfCountQueueSize) : null;
            _perfCountThreadsCount = (perfCountThreadsCount != Guid.Empty) ? new PerfMonCounters.SlowVector(perfCountThreadsCount) : null;
            _perfCountMessagesProcessed = perfCountMessagesProcessed;
            _perfCountSpeed = (perfCountSpeed != Guid.Empty) ? PerfMonCounters.DirectProxy.Get(perfCountSpeed) : null;
        }

        /// <summary>
        /// Worked example: this overload uses 1 eco thread plus 1 per CPU, and a maximum of 4
        /// threads plus 2 per CPU.
        /// </summary>
        public NsBalancedThreadPool(string name, string baseCoreSetting, bool revertPriorities, bool impersonateAsSvc, int maxQueueSize, int blockMilliseconds,
            Guid perfCountSpeed, Guid perfCountQueueSize, Guid perfCountThreadsCount)
            : this(name, baseCoreSetting, 1, 1, 4, 2, revertPriorities, impersonateAsSvc, maxQueueSize, blockMilliseconds, perfCountSpeed, perfCountQueueSize, perfCountThreadsCount)
        { }
        #pragma warning restore 1591

        /// <summary>
        /// Create instance of balance thread pool (optimized for NS) with queue and maximum thread settings, allows multiple asynchronous submissions 
        /// of actions to the thread pool. Please note that this pool can be used best where action doesn't require synchronous response back to caller 
        /// </summary>
        /// <param name="name">name for uniue identification in the system</param>
        /// <param name="queueSizeToBlock">amount of work items allowed in the queue before it blocks the queue in order to limit resource usage</param>
        /// <param name="maxWorkerCount">maximum amount of worker threads working against the queue. Too small amount will not require to the system resources available</param>
        /// <param name="idleWorkerMilliseconds">timeout for idle worker thread to expire if not finding work in the queue</param>
        public NsBalancedThreadPool(string name, int queueSizeToBlock, int maxWorkerCount, int idleWorkerMilliseconds)
            : this(name, string.Empty, false, true, Guid.Empty, Guid.Empty, Guid.Empty)
        {
            // These values are set after the chained constructor has run and replace what it set.
            // The maximum is never set below minThreadCount; for example, a maxWorkerCount of 0
            // with a minimum of 2 gives 2.
            maxQueueSizeUntilBlock = queueSizeToBlock;
            idleTimeoutMilliseconds = idleWorkerMilliseconds;
            maxThreadCount = maxWorkerCount > minThreadCount ? maxWorkerCount : minThreadCount;
        }
        #endregion // Ctors

        /// <summary>
        /// Updates the settings.
        /// </summary>
        protected override void UpdateSettings()
        {
            // A pool with no base setting name, such as one built by the four-argument
            // constructor, keeps its constructor values and never reads stored settings.
            if (String.IsNullOrEmpty(BaseCoreSettingName)) return;
            if (!_settingsCheck.IsReady()) return;

            const int a_minTraceSeconds = 5;
            
            // The trace interval is at least 5 seconds. Worked example: a stored 2 becomes 5
            // seconds (50,000,000 ticks), and the default is 30 seconds.
            long trace = (Math.Max(a_minTraceSeconds, Configuration.Core.Settings.Get(BaseCoreSettingName + "TraceSeconds", 30))) * TimeSpan.TicksPerSecond;
            int traceMaskVal = Configuration.Core.Settings.Get(BaseCoreSettingName + "Trace", 0);
            
            int sizeBlock = Configuration.Core.Settings.Get(BaseCoreSettingName + "SizeToBlock", maxQueueSizeUntilBlock);
            int sizeBlockMs = Configuration.Core.Settings.Get(BaseCoreSettingName + "BlockMs", 500);
            // A stored value of zero or less falls back to the current block time. When nothing is
            // stored, the value is 500 ms, not the current block time.
            sizeBlockMs = sizeBlockMs > 0 ? sizeBlockMs : queueBlockMilliseconds;

            int min = Configuration.Core.Settings.Get(BaseCoreSettingName + "ThreadCount", -1);
            min = min > 0 ? min : minThreadCount;
            int max = Configuration.Core.Settings.Get(BaseCoreSettingName + "ThreadCountMax", -1);
            // The stored maximum is used only when it is positive and not below the chosen
            // minimum. Otherwise the current maximum is kept.
            max = max > 0 && max >= min ? max : maxThreadCount;
            int idle = Configuration.Core.Settings.Get(BaseCoreSettingName + "IdleMs", DefaultIdleTimeout);
            idle = idle > 1 ? idle : DefaultIdleTimeout;
            int housek = Configuration.Core.Settings.Get(BaseCoreSettingName + "HouseKeeping", 30);
            housek = housek > 0 ? housek : 30;
            int kill = Configuration.Core.Settings.Get(BaseCoreSettingName + "KillMs", -1);
            // The field is written here directly and then written again below with Interlocked. A
            // value of zero or less turns into -1.
            killTimeoutMilliseconds = kill > 0 ? kill : -1;

            // Each value is swapped on its own, so a worker that reads in the middle of the update
            // can see a mix of old and new settings.
            Interlocked.Exchange(ref traceMask, traceMaskVal);
            Interlocked.Exchange(ref TraceCheck.Ticks, trace);
            Interlocked.Exchange(ref maxQueueSizeUntilBlock, sizeBlock);
            Interlocked.Exchange(ref queueBlockMilliseconds, sizeBlockMs);
            Interlocked.Exchange(ref minThreadCount, min);
            Interlocked.Exchange(ref maxThreadCount, max);
            Interlocked.Exchange(ref idleTimeoutMilliseconds, idle);
            Interlocked.Exchange(ref killTimeoutMilliseconds, kill);

            Interlocked.Exchange(ref HouseKeepingCheck.Ticks, housek * TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// Gets or sets a value indicating if each request should be placed in its own database context
        /// </summary>
        /// <remarks> <code>true</code> if each request should be placed in its own database context; otherwise, <code>false</code>.</remarks>
        public bool CreateDatabaseContext { get; set; }

        /// <summary>
        /// Reports the performance.
        /// </summary>
        /// <param name="force">if set to <code>true</code> [force].</param>
        public override void ReportPerformance(bool force)
        {
            base.ReportPerformance(force);
            if (!CommonPerformance.ReportPerformanceCounters || Brareza.Profiling.Threading.ProfilingPerformance.IsShuttingDown) return;

            // The count accumulated since the last report is extracted, so each message is added
            // to the counter only once.
            if (_perfCountMessagesProcessed != Guid.Empty) PerfMonCounters.IncrementBy(_perfCountMessagesProcessed, SpeedCalc.ExtractAccumulated()); 

            if (_perfCountQueueSize != null) _perfCountQueueSize.Next(reqQueue.Count);
            if (_perfCountThreadsCount != null) _perfCountThreadsCount.Next(ActiveWorkers.Count);
        }

        /// <summary>
        /// Frees the worker request.
        /// </summary>
        /// <param name="worker">The worker.</param>
        protected override void FreeWorkerRequest(Common.Threading.BalancedThreadPoolWorkerState worker)
        {
            base.FreeWorkerRequest(worker);
            if (_perfCountSpeed != null) _perfCountSpeed.Increment(); 
        }

        /// <summary>
        /// Workers the thread start.
        /// </summary>
        /// <param name="worker">The worker.</param>
        protected override void WorkerThreadStart(BalancedThreadPoolWorkerState worker)
        {
            bool taken = false;
            ThreadPoolWorkers<BalancedThreadPoolWorkerState, BalancedThreadPoolWorkerRequest> auxTpWorkers = null;
            try
            {
                // The start sequence runs while holding the ActiveWorkers lock, so worker threads
                // start one at a time. Code that locks ActiveWorkers waits until the start has
                // finished.
                Monitor.Enter(auxTpWorkers = ActiveWorkers, ref taken);
                try
                {
                    // A null is always stored when impersonation is off, which WorkerThreadFinish
                    // treats the same as a missing key.
                    worker["ictx"] = _impersonateAsSvc ? Impersonate.ImpersonateAsSvc() : null;
                }
                finally
                {
                    // This runs in a finally block, so the security context is set and the base
                    // start logic runs even when impersonation throws. Any exception from the base
                    // start is swallowed.
                    try
                    {
                        SecurityContextManager.SetContextData();
                        base.WorkerThreadStart(worker);
                    }
                    catch
                    {}
                }
            }
            finally
            {
                if (taken) Monitor.Exit(auxTpWorkers);
            }
        }

        /// <summary>
        /// Workers the thread finish.
        /// </summary>
        /// <param name="worker">The worker.</param>
        protected override void WorkerThreadFinish(Brareza.Common.Threading.BalancedThreadPoolWorkerState worker)
        {
            try
            {
                try
                {
                    // Base finish errors are swallowed so that the security context is still freed
                    // and the impersonation handle is still disposed.
                    base.WorkerThreadFinish(worker);
                }
                catch{}
            } 
            finally
            {
                try
                {
                    try
                    {
                        SecurityContextManager.FreeContextData();
                    } 
                    catch{}
                }
                finally
                {
                    // Disposing the handle last means the thread returns to its own identity only
                    // after the rest of the cleanup is done.
                    using (IDisposable iidd = worker["ictx"] as IDisposable)
                        if (iidd != null) worker.Remove("ictx");
                }
            }
        }

        /// <summary>
        /// Collects the statistics.
        /// </summary>
        /// <param name="worker">The worker.</param>
        protected override void CollectStatistics(Common.Threading.BalancedThreadPoolWorkerState worker)
        {
            // The statistics are gathered inside a thread database context only when
            // CreateDatabaseContext is set. The using statement accepts null when it is not.
            using (IDisposable ictx = CreateDatabaseContext ? ThreadDatabaseContext<AdminDatabaseContext>.TryEnter(false) : null)
                base.CollectStatistics(worker);
        }

        /// <summary>
        /// Executes the worker request.
        /// </summary>
        /// <param name="worker">The worker.</param>
        /// <param name="req">The req.</param>
        protected override void ExecuteWorkerRequest(Common.Threading.BalancedThreadPoolWorkerState worker, Common.Threading.BalancedThreadPoolWorkerRequest req)
        {
            // Each request runs inside its own top admin database context when
            // CreateDatabaseContext is set, and that context is disposed when the request ends,
            // even if it throws.
            using (IDisposable ictx = CreateDatabaseContext ? AdminDatabaseContext.GetTopContext() : null)
                base.ExecuteWorkerRequest(worker, req);
        }
    }
}
