using System;
using System.Web;
using Brareza.NS.ContextManagement;
using Brareza.NS.PerfCounters;
using Brareza.NS.Utilities;
using System.Security.Permissions;
using static Brareza.NS.Configuration.Core;
using Brareza.NS.Security;
using Brareza.Common.Threading;

namespace Brareza.NS.Threading
{
    /// <summary>
    /// Obsolete variant of <see cref="NSThreadPool"/> that adds no behaviour of its own
    /// </summary>
    [Obsolete("Obsolete since 7.5, not used much will be removed in next release")]
    public class AutoFlushLocalThreadPool : NSThreadPool
    {
        /// <summary>
        /// Just initializes <see cref="NSThreadPool"/> with default settings
        /// </summary>
        public AutoFlushLocalThreadPool()
            : this(null)
        {
        }

        /// <summary>
        /// Instance AutoFlushLocalThreadPool using defaults
        /// </summary>
        /// <param name="name">an option name for the thread pool, default is based on context file, or console, then context type</param>
        public AutoFlushLocalThreadPool(string name)
            : base(name, DefaultMinWorkerThreads, 0, DefaultMaxWorkerThreads, int.MaxValue, DefaultIdleTimeout, -1)
        {
        }

        /// <summary>
        /// Instance AutoFlushLocalThreadPool with specified settings
        /// </summary>
        /// <param name="name">an option name for the thread pool, default is based on context file, or console, then context type</param>
        /// <param name="minWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, minWorkerThreads ==&gt; fixedWorkerThreads</see></param>
        /// <param name="minWorkerThreadsPerCPU">Extra fixed threads when cpu > 1. <see cref="LocalThreadPool.FixedWorkerThreadCount"/></param>
        /// <param name="maxWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, maxWorkerThreads ==&gt; maxWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreadsPerCPU">Extra threads when cpu > 1. <see cref="LocalThreadPool.MaxWorkerThreadCount"/></param>
        /// <param name="idleTimeout"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, idleTimeout ==&gt; idleTimeoutMilliseconds</see></param>
        /// <param name="maxQueueSize">Setting which determines how many messages should at the most be queued before we block, replaces hijacking</param>
        public AutoFlushLocalThreadPool(string name, int minWorkerThreads, int minWorkerThreadsPerCPU, int maxWorkerThreads, int maxWorkerThreadsPerCPU, int idleTimeout, int maxQueueSize)
            : base(name, minWorkerThreads, minWorkerThreadsPerCPU, maxWorkerThreads, maxWorkerThreadsPerCPU, idleTimeout, maxQueueSize)
        {
        }

        #pragma warning disable 1591
        /// <summary>
        /// This passes through to the obsolete NSThreadPool overload, which sets both per-CPU
        /// values to 0.
        /// </summary>
        [Obsolete("This constructor being obsoleted and no longer being support, please use other constructor instead")]
        public AutoFlushLocalThreadPool(string name, int minWorkerThreads, int maxWorkerThreads, int idleTimeout, int maxQueueSize)
            : base(name, minWorkerThreads, maxWorkerThreads,idleTimeout, maxQueueSize)
        {
        }
        #pragma warning restore 1591

        /// <summary>
        /// Instance AutoFlushLocalThreadPool with specified settings
        /// </summary>
        /// <param name="name">an option name for the thread pool, default is based on context file, or console, then context type</param>
        /// <param name="minWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, minWorkerThreads ==&gt; fixedWorkerThreads</see></param>
        /// <param name="minWorkerThreadsPerCPU">Extra fixed threads when cpu > 1. <see cref="LocalThreadPool.FixedWorkerThreadCount"/></param>
        /// <param name="maxWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, maxWorkerThreads ==&gt; maxWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreadsPerCPU">Extra threads when cpu > 1. <see cref="LocalThreadPool.MaxWorkerThreadCount"/></param>
        /// <param name="idleTimeout"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, idleTimeout ==&gt; idleTimeoutMilliseconds</see></param>
        /// <param name="maxQueueSize">Setting which determines how many messages should at the most be queued before we block, replaces hijacking</param>
        /// <param name="workerStartCallback">delegate method to be called at each worker thread start</param>
        /// <param name="workerStopCallback">delegate method to be called at each worker thread stop</param>
        public AutoFlushLocalThreadPool(string name, int minWorkerThreads, int minWorkerThreadsPerCPU, int maxWorkerThreads, int maxWorkerThreadsPerCPU, int idleTimeout, int maxQueueSize, LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback)
            : base(name, minWorkerThreads, minWorkerThreadsPerCPU, maxWorkerThreads, maxWorkerThreadsPerCPU, idleTimeout, maxQueueSize, workerStartCallback, workerStopCallback)
        {
        }
        #pragma warning disable 1591
        /// <summary>
        /// This passes through to the obsolete NSThreadPool overload, which sets both per-CPU
        /// values to 0 and keeps impersonation on.
        /// </summary>
        [Obsolete("This constructor being obsoleted and no longer being support, please use other constructor instead")]
        public AutoFlushLocalThreadPool(string name, int minWorkerThreads, int maxWorkerThreads, int idleTimeout, int maxQueueSize, LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback)
            : base(name, minWorkerThreads, maxWorkerThreads, idleTimeout, maxQueueSize, workerStartCallback, workerStopCallback)
        {
        }
        #pragma warning restore 1591

        /// <summary>
        /// Instance AutoFlushLocalThreadPool with specified settings
        /// </summary>
        /// <param name="name">an option name for the thread pool, default is based on context file, or console, then context type</param>
        /// <param name="minWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, minWorkerThreads ==&gt; fixedWorkerThreads</see></param>
        /// <param name="minWorkerThreadsPerCPU">Extra fixed threads when cpu > 1. <see cref="LocalThreadPool.FixedWorkerThreadCount"/></param>
        /// <param name="maxWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, maxWorkerThreads ==&gt; maxWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreadsPerCPU">Extra threads when cpu > 1. <see cref="LocalThreadPool.MaxWorkerThreadCount"/></param>
        /// <param name="idleTimeout"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, idleTimeout ==&gt; idleTimeoutMilliseconds</see></param>
        /// <param name="maxQueueSize">Setting which determines how many messages should at the most be queued before we block, replaces hijacking</param>
        /// <param name="workerStartCallback">delegate method to be called at each worker thread start</param>
        /// <param name="workerStopCallback">delegate method to be called at each worker thread stop</param>
        /// <param name="impersonateService">if <c>true</c>, worker thread will be impersonated as service account</param>
        public AutoFlushLocalThreadPool(string name, int minWorkerThreads, int minWorkerThreadsPerCPU, int maxWorkerThreads, int maxWorkerThreadsPerCPU, int idleTimeout, int maxQueueSize, LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback, bool impersonateService)
            : base(name, minWorkerThreads, minWorkerThreadsPerCPU, maxWorkerThreads, maxWorkerThreadsPerCPU, idleTimeout, maxQueueSize, workerStartCallback, workerStopCallback, impersonateService)
        {
        }
        #pragma warning disable 1591
        /// <summary>
        /// This passes through to the obsolete NSThreadPool overload, which sets both per-CPU
        /// values to 0. The database context flag stays false.
        /// </summary>
        [Obsolete("This constructor being obsoleted and no longer being support, please use other constructor instead")]
        public AutoFlushLocalThreadPool(string name, int minWorkerThreads, int maxWorkerThreads, int idleTimeout, int maxQueueSize, LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback, bool impersonateService)
            : base(name, minWorkerThreads, maxWorkerThreads, idleTimeout, maxQueueSize, workerStartCallback, workerStopCallback, impersonateService)
        {
        }
        #pragma warning restore 1591
    }
}
