using Brareza.NS.Utilities;
using Brareza.Common.Threading;
using System.Threading;
using System;
using Brareza.Profiling.Threading;
using Brareza.Interop;

namespace Brareza.NS.Threading
{
    /// <summary>
    /// Provides 'static' threads, each time item is queued, idle thread will be used to process the work, or new one will be created if
    /// all threads are busy
    /// </summary>
    public static class GlobalThreadPool
    {
        private static NSThreadPool _instance;

        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Initializes static instance
        /// </summary>
        /// <returns>true when the instance is available</returns>
        public static bool Initialize()
        {
            return Instance != null;
        }

        /// <summary>
        /// Gets singleton instance 
        /// </summary>
        public static NSThreadPool Instance
        {
            get
            {
                // This is double-checked locking. The fast path reads the field without taking the
                // lock, and the second check inside the lock stops two threads from both building
                // a pool.
                if (_instance != null)
                    return _instance;
                lock (SyncRoot)
                {
                    if (_instance != null)
                        return _instance;
                    // The pool is built while impersonating the service account, so the fixed
                    // workers started during construction are created under that identity.
                    using (Impersonate.ImpersonateAsSvc())
                    {
                        int min, max;
                        // Only the first value returned, the CLR pool's maximum worker thread
                        // count, is used here. The out variable named max (the completion-port
                        // count) is overwritten on the next line.
                        ThreadPool.GetMaxThreads(out min, out max);
                        max = min < 1 ? 4 : min;
                        // Worked example: with 8 processors in the main service, the limit is
                        // min(8*4, CLR maximum) and then at most 128, which gives 32. Outside the
                        // main service the same machine gets min(8, ...), which is 8, and the cap
                        // there is 32.
                        max = Math.Min(ProfilingPerformance.InMainService ? ProfilingPerformance.CurrentProcessorCount * 4 : ProfilingPerformance.CurrentProcessorCount, max); 
                        max = Math.Min(ProfilingPerformance.InMainService ? 128 : 32, max); // cap the thread count of the global pool

                        // The pool starts with no fixed threads, has a 30-second idle timeout, has
                        // no queue limit (-1), impersonates the service account, and creates a
                        // database context for each request.
                        NSThreadPool inst = new NSThreadPool("NS_GlobalThreadPool", 0, 0, max, 4, 30*1000, -1, null, null, true, true);
                        // The barrier makes sure the fully built pool is visible before other
                        // threads can read the reference on the lock-free fast path above.
                        Thread.MemoryBarrier();
                        _instance = inst;
                        // The work item is queued only after _instance is assigned, so any code on
                        // the worker that reads Instance gets this pool back instead of waiting on
                        // the lock.
                        inst.QueueUserWorkItem(GlobalPoolInitializationCallback, inst, false, false, false); // setting static Brareza.Common.Threading.SmpEntries.MainPool
                        return inst;
                    }
                }
            }
        }

        private static void GlobalPoolInitializationCallback(object state)
        {
            ISmpThreadPool mainPool = state as ISmpThreadPool;
            if (mainPool != null)
                SmpEntries.MainPool = mainPool;
        }

        /// <summary>
        /// Same as <see cref="LocalThreadPool.QueueUserWorkItem(System.Threading.WaitCallback)"/> with additional false parameters
        /// </summary>
        public static bool QueueGlobalUserWorkItem(WaitCallback waitCallback, object state)
        {
            return Instance.QueueUserWorkItem(waitCallback, state, false, false, false);
        }

        /// <summary>
        /// Same as <see cref="LocalThreadPool.QueueUserWorkItem(System.Threading.WaitCallback)"/> but with propagateExecutionContext parameter
        /// </summary>
        /// <remarks>
        /// In case of the MARS usage, execution context may contain reference to the transaction - be carefull since strongly referenced transaction
        /// will never be removed from the stack MARS. In case the transaction is being used by any external object (i.e: ADO.command) then
        /// it may create a resource locking problems, i.e: sql server blocked state
        /// </remarks>
        public static bool QueueGlobalUserWorkItem(WaitCallback waitCallback, object state, bool propagateExecutionContext)
        {
            return Instance.QueueUserWorkItem(waitCallback, state, propagateExecutionContext);
        }

        /// <summary>
        /// Same as <see cref="LocalThreadPool.QueueUserWorkItem(System.Threading.WaitCallback)"/> with additional parameters
        /// </summary>
        public static bool QueueGlobalUserWorkItem(WaitCallback waitCallback, object state, bool propagateExecutionContext, bool isRequeue)
        {
            return Instance.QueueUserWorkItem(waitCallback, state, propagateExecutionContext, isRequeue);
        }

        /// <summary>
        /// Same as <see cref="LocalThreadPool.QueueUserWorkItem(System.Threading.WaitCallback)"/>
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        public static bool QueueGlobalUserWorkItem(WaitCallback waitCallback)
        {
            return Instance.QueueUserWorkItem(waitCallback);
        }
    }
}
