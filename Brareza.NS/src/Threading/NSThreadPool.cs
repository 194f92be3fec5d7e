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
    /// Kind of Brareza LocalThreadPool with database context, security context and impersonation support
    /// </summary>
    public class NSThreadPool : LocalThreadPool
    {
        /// <summary>
        /// Just initializes <see cref="LocalThreadPool"/> with default settings
        /// </summary>
        public NSThreadPool()
            : this(null)
        {
        }

        /// <summary>
        /// Instance NSThreadPool using defaults
        /// </summary>
        /// <param name="name">an option name for the thread pool, default is based on context file, or console, then context type</param>
        public NSThreadPool(string name)
            : this(name, DefaultMinWorkerThreads, 0, DefaultMaxWorkerThreads, int.MaxValue, DefaultIdleTimeout, -1)
        {
        }

        /// <summary>
        /// Instance NSThreadPool with specified settings
        /// </summary>
        /// <param name="name">an option name for the thread pool, default is based on context file, or console, then context type</param>
        /// <param name="minWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, minWorkerThreads ==&gt; fixedWorkerThreads</see></param>
        /// <param name="minWorkerThreadsPerCpu">Setting to spawn extra fixed threads based on amount of cores, for actual amount see <see cref="LocalThreadPool.FixedWorkerThreadCount">FixedWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, maxWorkerThreads ==&gt; maxWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreadsPerCpu">Setting to spawn extra max-threads based on amount of cores, for actual amount see <see cref="LocalThreadPool.MaxWorkerThreadCount">MaxWorkerThreadCount</see></param>
        /// <param name="idleTimeout"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, idleTimeout ==&gt; idleTimeoutMilliseconds</see></param>
        /// <param name="maxQueueSize">Setting which determines how many messages should at the most be queued before we block, replaces hijacking</param>
        public NSThreadPool(string name, int minWorkerThreads, int minWorkerThreadsPerCpu, int maxWorkerThreads, int maxWorkerThreadsPerCpu, int idleTimeout, int maxQueueSize)
            : this(name, minWorkerThreads, minWorkerThreadsPerCpu, maxWorkerThreads, maxWorkerThreadsPerCpu, idleTimeout, maxQueueSize, null, null)
        {
        }

        #pragma warning disable 1591
        /// <summary>
        /// Passing 0 for both per-CPU values means this overload adds no extra threads for
        /// additional cores.
        /// </summary>
        [Obsolete("This constructor is longer supported; please use one of the other constructors instead.")]
        public NSThreadPool(string name, int minWorkerThreads, int maxWorkerThreads, int idleTimeout, int maxQueueSize)
            : this(name, minWorkerThreads, 0, maxWorkerThreads, 0, idleTimeout, maxQueueSize, null, null)
        {
        }

        #pragma warning restore 1591

        /// <summary>
        /// Instance NSThreadPool with specified settings
        /// </summary>
        /// <param name="name">an option name for the thread pool, default is based on context file, or console, then context type</param>
        /// <param name="minWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, minWorkerThreads ==&gt; fixedWorkerThreads</see></param>
        /// <param name="minWorkerThreadsPerCpu">Setting to spawn extra fixed threads based on amount of cores, for actual amount see <see cref="LocalThreadPool.FixedWorkerThreadCount">FixedWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, maxWorkerThreads ==&gt; maxWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreadsPerCpu">Setting to spawn extra max-threads based on amount of cores, for actual amount see <see cref="LocalThreadPool.MaxWorkerThreadCount">MaxWorkerThreadCount</see></param>
        /// <param name="idleTimeout"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, idleTimeout ==&gt; idleTimeoutMilliseconds</see></param>
        /// <param name="maxQueueSize">Setting which determines how many messages should at the most be queued before we block, replaces hijacking</param>
        /// <param name="workerStartCallback">delegate method to be called at each worker thread start</param>
        /// <param name="workerStopCallback">delegate method to be called at each worker thread stop</param>
        public NSThreadPool(string name, int minWorkerThreads, int minWorkerThreadsPerCpu, int maxWorkerThreads, int maxWorkerThreadsPerCpu, int idleTimeout, int maxQueueSize, LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback)
            : this(name, minWorkerThreads, minWorkerThreadsPerCpu, maxWorkerThreads, maxWorkerThreadsPerCpu, idleTimeout, maxQueueSize, workerStartCallback, workerStopCallback, true)
        {
        }

        #pragma warning disable 1591
        /// <summary>
        /// This goes through the obsolete eight-argument overload, which then passes 0 for both
        /// per-CPU values.
        /// </summary>
        [Obsolete("This constructor is longer supported; please use one of the other constructors instead.")]
        public NSThreadPool(string name, int minWorkerThreads, int maxWorkerThreads, int idleTimeout, int maxQueueSize, LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback)
            : this(name, minWorkerThreads, maxWorkerThreads, idleTimeout, maxQueueSize, workerStartCallback, workerStopCallback, true)
        {
        }
        #pragma warning restore 1591

        /// <summary>
        /// Instance NSThreadPool with specified settings
        /// </summary>
        /// <param name="name">an option name for the thread pool, default is based on context file, or console, then context type</param>
        /// <param name="minWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, minWorkerThreads ==&gt; fixedWorkerThreads</see></param>
        /// <param name="minWorkerThreadsPerCpu">Setting to spawn extra fixed threads based on amount of cores, for actual amount see <see cref="LocalThreadPool.FixedWorkerThreadCount">FixedWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, maxWorkerThreads ==&gt; maxWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreadsPerCpu">Setting to spawn extra max-threads based on amount of cores, for actual amount see <see cref="LocalThreadPool.MaxWorkerThreadCount">MaxWorkerThreadCount</see></param>
        /// <param name="idleTimeout"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, idleTimeout ==&gt; idleTimeoutMilliseconds</see></param>
        /// <param name="maxQueueSize">Setting which determines how many messages should at the most be queued before we block, replaces hijacking</param>
        /// <param name="workerStartCallback">delegate method to be called at each worker thread start</param>
        /// <param name="workerStopCallback">delegate method to be called at each worker thread stop</param>
        /// <param name="impersonateService">if <c>true</c>, worker thread will be impersonated as service account</param>
        public NSThreadPool(string name, int minWorkerThreads, int minWorkerThreadsPerCpu, int maxWorkerThreads, int maxWorkerThreadsPerCpu, int idleTimeout, int maxQueueSize, LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback, bool impersonateService)
            : this(name, minWorkerThreads, minWorkerThreadsPerCpu, maxWorkerThreads, maxWorkerThreadsPerCpu, idleTimeout, maxQueueSize, workerStartCallback, workerStopCallback, impersonateService, false)
            {}

        /// <summary>
        /// The field starts as true, but the constructor assigns it from its argument, so after
        /// construction it holds what the caller asked for.
        /// </summary>
        private readonly bool _impersonateService = true;
        /// <summary>
        /// Instance NSThreadPool with specified settings
        /// </summary>
        /// <param name="name">an option name for the thread pool, default is based on context file, or console, then context type</param>
        /// <param name="minWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, minWorkerThreads ==&gt; fixedWorkerThreads</see></param>
        /// <param name="minWorkerThreadsPerCpu">Setting to spawn extra fixed threads based on amount of cores, for actual amount see <see cref="LocalThreadPool.FixedWorkerThreadCount">FixedWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreads"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, maxWorkerThreads ==&gt; maxWorkerThreadCount</see></param>
        /// <param name="maxWorkerThreadsPerCpu">Setting to spawn extra max-threads based on amount of cores, for actual amount see <see cref="LocalThreadPool.MaxWorkerThreadCount">MaxWorkerThreadCount</see></param>
        /// <param name="idleTimeout"><see cref="LocalThreadPool(String,Int32,Int32,Int32,Int32,Int32)">see LocalThreadPool, idleTimeout ==&gt; idleTimeoutMilliseconds</see></param>
        /// <param name="maxQueueSize">Setting which determines how many messages should at the most be queued before we block, replaces hijacking</param>
        /// <param name="workerStartCallback">delegate method to be called at each worker thread start</param>
        /// <param name="workerStopCallback">delegate method to be called at each worker thread stop</param>
        /// <param name="impersonateService">if <c>true</c>, worker thread will be impersonated as service account</param>
        /// <param name="createDatabaseContext">Create a database context at the top for the work items</param>
        public NSThreadPool(string name, int minWorkerThreads, int minWorkerThreadsPerCpu, int maxWorkerThreads, int maxWorkerThreadsPerCpu, int idleTimeout, int maxQueueSize, LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback, bool impersonateService, bool createDatabaseContext)
            : base(name, minWorkerThreads, minWorkerThreadsPerCpu, maxWorkerThreads, maxWorkerThreadsPerCpu, idleTimeout, maxQueueSize, workerStartCallback, workerStopCallback, false, false)
        {
            // Any exception thrown while the settings are read or the pool is set up is traced and
            // then rethrown, so a caller never gets back a pool whose setup did not finish. The
            // base constructor is called with its last two
            // flags false, and Initialise is then run here after the two flags below are stored.
            try
            {
                // These fields are stored before Initialise runs, because Initialise may start the
                // fixed workers, and WorkerThreadStart reads _impersonateService on each new
                // thread.
                _impersonateService = impersonateService;
                CreateDatabaseContext = createDatabaseContext;
                int fMinThreads, fMaxThreads;
                // Works out the real minimum and maximum thread counts from the flat values plus
                // their per-CPU extras, and Initialise then takes these results instead of the raw
                // arguments.
                GetThreadingMinMax(minWorkerThreads, minWorkerThreadsPerCpu, maxWorkerThreads, maxWorkerThreadsPerCpu, out fMinThreads, out fMaxThreads);
                this.Initialise(ref name, ref fMinThreads, ref fMaxThreads, ref idleTimeout, ref maxQueueSize, workerStartCallback, workerStopCallback);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("NSThreadPool error: " + ex.Message + "\n" + ex.StackTrace);
                throw;
            }
        }

        #pragma warning disable 1591
        /// <summary>
        /// Passing 0 for both per-CPU values means no extra threads are added for additional cores,
        /// and the database context flag falls back to false.
        /// </summary>
        [Obsolete("This constructor is longer supported; please use one of the other constructors instead.")]
        public NSThreadPool(string name, int minWorkerThreads, int maxWorkerThreads, int idleTimeout, int maxQueueSize, LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback, bool impersonateService)
            : this(name, minWorkerThreads, 0, maxWorkerThreads, 0, idleTimeout, maxQueueSize, workerStartCallback, workerStopCallback, impersonateService)
        {
        }
        #pragma warning restore 1591

        /// <summary>
        /// Impersonate As <see cref="BaseUtils.ImpersonateService">Service</see>
        /// </summary>
        public bool ImpersonateService
        {
            get
            {
                return _impersonateService;
            }
        }

        /// <summary>
        /// Gets or sets if each request should be placed in its own database context
        /// </summary>
        public bool CreateDatabaseContext { get; set; }

        /// <summary>
        /// Clears the queue causing all queued messages to be processed and disposed without delay.
        /// </summary>
        public override void ClearQueue()
        {
            base.ClearQueue();
        }

        /// <summary>
        /// Closes all worker threads, see base implementation
        /// </summary>
        protected override void AbortAllThreads()
        {
            base.AbortAllThreads();
        }

        /// <summary>
        /// See base implementation
        /// </summary>
        protected override void SpawnWorker(int threadCount, EWorkerReason reason)
        {
            base.SpawnWorker(threadCount, reason);
        }

        /// <summary>
        /// Creates a worker thread, see base implementation
        /// </summary>
        protected override Thread CreateWorkerThread(string name, ParameterizedThreadStart threadStart)
        {
            return base.CreateWorkerThread(name, threadStart);
        }

        /// <summary>
        /// BeginInvoke implementation, passes the call to the base implementation.
        /// </summary>
        public override IAsyncResult BeginInvoke(Delegate d, object[] parameters, AsyncCallback callback, object state)
        {
            // TargetInvocationException is rethrown with its original stack, so this wrapper does
            // not change what the caller sees.
            try
            {
                return base.BeginInvoke(d, parameters, callback, state);
            }
            catch (System.Reflection.TargetInvocationException)
            {
                throw;
            }
        }

        /// <summary>
        /// EndInvoke implementation, passes the call to the base implementation.
        /// </summary>
        public override object EndInvoke(IAsyncResult asyncResult)
        {
            try
            {
                object o = base.EndInvoke(asyncResult);
                return o;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Called by new worker thread to begin worker thread work
        /// </summary>
        protected override void WorkerThreadStart(LocalThreadPoolWorkerState worker, ref object state)
        {
            try
            {
                // The impersonation handle is kept in the worker state under "ictx" so that
                // WorkerThreadFinish can dispose it on the same thread. If impersonation is off,
                // nothing is stored under that key.
                if (_impersonateService)
                    worker["ictx"] = Impersonate.ImpersonateAsSvc();
            }
            finally
            {
                // This runs in a finally block, so the security context is set and the base start
                // logic runs even when impersonation throws. Any exception from the base start is
                // swallowed, so the worker thread is never torn down by a failed start.
                try
                {
                    SecurityContextManager.SetContextData();
                    base.WorkerThreadStart(worker, ref state);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Called by worker thread to perform finish steps when thread is exiting
        /// </summary>
        protected override void WorkerThreadFinish(LocalThreadPoolWorkerState worker)
        {
            try
            {
                try
                {
                    // Base finish errors are swallowed so that the security context is still freed
                    // and the impersonation handle is still disposed afterwards.
                    base.WorkerThreadFinish(worker);
                }
                catch
                {
                }
            }
            finally
            {
                try
                {
                    try
                    {
                        SecurityContextManager.FreeContextData();
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    // This step comes last, after the security data is freed, so the thread goes
                    // back to its own identity only once all cleanup that ran under the service
                    // account is done. A null or non-disposable entry is skipped, and the key is
                    // removed only when a handle was found.
                    using (IDisposable iidd = worker["ictx"] as IDisposable)
                    {
                        if (iidd != null)
                            worker.Remove("ictx");
                    }
                }
            }
        }

        /// <summary>
        /// Called by abort process for all active worker threads
        /// </summary>
        protected override void WorkerThreadStop(ref object state)
        {
        }

        /// <summary>
        /// Processes statistics, optionally within a thread database context
        /// </summary>
        protected override void CollectStatistics(LocalThreadPoolWorkerState worker)
        {
            // The statistics run inside a thread database context only when CreateDatabaseContext
            // is set. When it is false the using statement gets null, which it accepts, so nothing
            // is disposed.
            using (IDisposable ictx = CreateDatabaseContext ? ThreadDatabaseContext<AdminDatabaseContext>.TryEnter(false) : null)
                base.CollectStatistics(worker);
        }

        /// <summary>
        /// Called by workers to execute items from our queue.
        /// Each request is optionally wrapped into a top admin database context
        /// </summary>
        protected override void ExecuteWorkerRequest(LocalThreadPoolWorkerState worker, UserWorkItem req)
        {
            // Each request gets its own top admin database context, and that context is disposed
            // as soon as the request returns, even if the request throws.
            using (IDisposable ictx = CreateDatabaseContext ? AdminDatabaseContext.GetTopContext() : null)
                base.ExecuteWorkerRequest(worker, req);
        }

        /// <summary>
        /// Ensures the security context data is set before executing the work item
        /// </summary>
        protected override void ExecuteUserWorkItem(UserWorkItem workItem)
        {
            // Work items can run on a thread whose security data was freed or never set, so the
            // data is filled in again here, but only when it is empty, so an existing context is
            // not overwritten.
            if (SecurityContextManager.IsRawContextDataEmpty())
                SecurityContextManager.SetContextData();

            base.ExecuteUserWorkItem(workItem);
        }

        /// <summary>
        /// Spawns another worker thread when forced or when the current worker count is below the maximum.
        /// </summary>
        /// <param name="forced">if set to <c>true</c>, a worker is spawned regardless of the current worker count</param>
        public void SpawnThread(bool forced)
        {
            // Without forced, a spawn is skipped once the pool already has MaxWorkerThreadCount
            // workers. With forced, the pool can grow past that limit.
            if (forced || CurrentWorkerThreadCount < MaxWorkerThreadCount)
            {
                SpawnWorker(1, EWorkerReason.LocalThreadPool_Other);
            }
        }
    }
}
