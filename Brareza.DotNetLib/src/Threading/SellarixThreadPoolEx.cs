/*
 * Runs queued callbacks on a private set of background threads whose number is kept between a
 * configurable minimum and maximum. The QueueWorkItems overloads wrap caller items as work items
 * and push them into one of four priority queues under TaskQueuesLocker. They then call
 * UpdateThreads, which spawns workers to match the backlog. Each worker loops in WorkerThreadRun:
 * it waits through ThreadActivity.WaitAny, drains the queues highest priority first, and retires
 * through CheckTerminate after a long idle spell. m_threadList is both the worker registry and the
 * lock that guards it. Stop sets the terminate event and polls until the registry is empty or
 * shutdown begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Brareza.DotNetLib.Logging;


namespace Brareza.DotNetLib.Threading
{
    /// <summary>
    /// Implements thread pool with limited work item processing thread count.
    /// </summary>
    /// <remarks>
    ///  Main idea: use own thread pool to limit the number of wait callback threads.
    /// </remarks>
	public class SellarixThreadPoolEx : ISellarixThreadPool, ISellarixUnique, IDisposable
	{
		/// <summary>
		/// Shortest gap between two idle workers leaving the pool, so idle threads retire one at a
		/// time, at most one every 250 ms.
		/// </summary>
		static readonly TimeSpan MinThreadExitTimeout = TimeSpan.FromMilliseconds(250);
        /// <summary>
        /// A worker must have gone this long without processing anything before CheckTerminate lets
        /// it exit.
        /// </summary>
        static readonly TimeSpan MinThreadIdleTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Passed to ThreadActivity.WaitAny as the wait length in milliseconds for each pass of the
        /// worker loop.
        /// </summary>
        private const int DefaultWorkerWaitTimeout = 10000;  // 10 seconds

        /// <summary>Parts to wait until it's checked whether engine requested to stop.</summary>
        private const int WakeStepWaitMilliseconds = 1000;   // 1 second

        /// <summary>
        /// Used by the parameterless constructor and as the field's initial value before
        /// SetThreadCounts runs.
        /// </summary>
        private const int DefaultMaximumThreadCount = 48;

		/// <summary>Minimum number of threads.</summary>
        protected volatile int m_minimumThreadCount;

        /// <summary>Maximum number of threads.</summary>
        protected volatile int m_maximumThreadCount = DefaultMaximumThreadCount;

        /// <summary>
        /// Lock object used to synchronize access to the work item queue.
        /// </summary>
        protected object TaskQueuesLocker = new object();

        /// <summary>
        /// Four FIFO queues, one per work priority; GetNextWorkItemFromQueue serves a lower queue
        /// only when every higher one is empty.
        /// </summary>
        protected Queue<SellarixThreadPoolWorkItemEx> m_taskQueueHigh = new Queue<SellarixThreadPoolWorkItemEx>();
        protected Queue<SellarixThreadPoolWorkItemEx> m_taskQueueNormal = new Queue<SellarixThreadPoolWorkItemEx>();
        protected Queue<SellarixThreadPoolWorkItemEx> m_taskQueueLower = new Queue<SellarixThreadPoolWorkItemEx>();
        protected Queue<SellarixThreadPoolWorkItemEx> m_taskQueueLowest = new Queue<SellarixThreadPoolWorkItemEx>();

        /// <summary>This will be removed, don't rely on it anymore.</summary>
        [Obsolete("This will be gone after 7.5.SP1, please don't use it ('Queue' menthods will wake engine automatically).")]
        protected ManualResetEvent m_eventNewWorkitems = new ManualResetEvent(false);
        /// <summary>
        /// Set by Stop and cleared by Start; the worker loop returns when WaitAny reports index 0
        /// or 1.
        /// </summary>
        protected ManualResetEvent m_terminateEvent = new ManualResetEvent(false);
        
        [Obsolete("Not in use since 7.5. Please use the lock object \"TaskQueuesLocker\" instead.")]
		protected Mutex m_accessTaskQueue;
        
        [Obsolete("Not in use since 7.5. Please use the lock object \"m_threadList\" instead.")]
		protected Mutex m_accessThreadList;

        /// <summary>
        /// Registry of worker threads, also used as the lock object for itself and for
        /// _lastThreadExit; threads are added in UpdateThreads and removed in CheckTerminate,
        /// RemoveDeadThreads and OnWorkerThreadTerminated.
        /// </summary>
        protected List<Thread> m_threadList = new List<Thread>();
        protected ThreadPriority m_defaultThreadPriority = ThreadPriority.Normal;

        /// <summary>
        /// Time of the last idle retirement, read and written only under the m_threadList lock in
        /// CheckTerminate.
        /// </summary>
        private DateTime _lastThreadExit = DateTime.MinValue;

        /// <summary>Thread identification / debugging purposes.</summary>
        public virtual string Name { get; set; }
        /// <summary>Number of work items processed.</summary>
        public long ProcessedMessages { get { return Interlocked.Read(ref _processedMessages); } }
        /// <summary>
        /// Incremented once per processed item with Interlocked, so concurrent workers never lose a
        /// count.
        /// </summary>
        private long _processedMessages;
        /// <summary>For counter micros, not tightly synchronized with Threads.Count.</summary>
        internal long StartedThreads { get { return Interlocked.Read(ref _startedThreads); } }
        /// <summary>
        /// Cumulative count of workers that ever started; it is never decremented when a worker
        /// exits.
        /// </summary>
        private long _startedThreads;
        /// <summary>Not interested in count locks, just plain volatile is OK.</summary>
        private int _activeThreadCount;


#region Property Helpers
        /// <summary>Active thread count during monitoring.</summary>
        internal int ActiveWorkerThreadCount { get { return _activeThreadCount; } }

        /// <summary>Total threads being monitored currently.</summary>
        public int CurrentWorkerThreadCount { get { return m_threadList.Count; } }
        
        /// <summary>
        /// Sums the four queue counts without taking TaskQueuesLocker, so the value is a snapshot
        /// that other threads may already have changed.
        /// </summary>
        public virtual int QueuedWorkItemCount
        {
            get { return m_taskQueueHigh.Count + m_taskQueueNormal.Count + m_taskQueueLower.Count + m_taskQueueLowest.Count; }
        }

        public int MinimumThreadCount
        {
            get { return m_minimumThreadCount; }
            // Validation uses the current maximum, so setting a minimum above it throws; raise
            // MaximumThreadCount first.
            set { SetThreadCounts(value, m_maximumThreadCount); }
        }

		public int MaximumThreadCount
		{
            get { return m_maximumThreadCount; }
            // Validation uses the current minimum, so lowering the maximum below it throws; lower
            // MinimumThreadCount first.
            set { SetThreadCounts(m_minimumThreadCount, value); }
		}
#endregion Property Helpers

        /// <summary>
        /// Constructor - simply call base with current default values.
        /// </summary>
		public SellarixThreadPoolEx()
            : this(0, DefaultMaximumThreadCount, ThreadPriority.Normal)
        {
        }
		public SellarixThreadPoolEx(int minThreads, int maxThreads)
			: this(minThreads, maxThreads, ThreadPriority.Normal)
		{
		}

        public Guid UniqueId { get; set; }

        /// <summary>
        /// Constructor - make sure defaults are initialized.
        /// </summary>
        /// <param name="minThreads">Minimum number of threads.</param>
        /// <param name="maxThreads">Maximum number of threads.</param>
		public SellarixThreadPoolEx(int minThreads, int maxThreads, ThreadPriority defaultThreadPriority)
		{
            m_defaultThreadPriority = defaultThreadPriority;

            // Validation and the first UpdateThreads run here; no thread is spawned yet because
            // the queues start empty.
            SetThreadCounts(minThreads, maxThreads);
            SellarixUniqueObjects.Register(this);
		}

        /// <summary>
        /// Set min and max thread counts and then update threads.
        /// </summary>
        protected void SetThreadCounts(int minimum, int maximum)
        {
            // Rejects bad ranges before touching either field, so a failed call leaves both counts
            // unchanged; for example, minimum 5 with maximum 3 throws at the third check.
            if (minimum < 0)
            {
				throw new InvalidOperationException("MinimumThreadCount cannot be less than zero.");
            }

            if (maximum < 1)
            {
				throw new InvalidOperationException("MaximumThreadCount cannot be less than one.");
            }

            if (minimum > maximum)
            {
				throw new InvalidOperationException("MaximumThreadCount must be greater than or equal to MinimumThreadCount.");
            }

            m_minimumThreadCount = minimum;
            m_maximumThreadCount = maximum;

            // Re-evaluates the pool against the new bounds; threads are added only while work is
            // queued, so a raised minimum is not pre-spawned and only stops idle workers from
            // retiring.
            UpdateThreads();
        }

        /// <summary>
        /// Must run under the m_threadList lock. It prunes null or stopped threads and reports
        /// whether the calling thread is still a registered worker, which tells UpdateThreads the
        /// call came from inside a callback.
        /// </summary>
        private bool RemoveDeadThreads()
        {
            if (m_threadList.Count <= 0)
            {
                return false;
            }

            var self = false;

            var current = Thread.CurrentThread;

            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // thread into the current slot.
            for (var lix = 0; lix < m_threadList.Count; )
            {
                var thread = m_threadList[lix];
                if (thread == null || thread.ThreadState == ThreadState.Stopped)
                {
                    m_threadList.RemoveAt(lix);

                    if (SellarixThreadPool.VerboseLevel > 0 && SellarixLog.IsProfile)
                    {
                        SellarixLog.ReportProfile("-Worker thread: " + (thread == null ? -1 : thread.ManagedThreadId) + " (dead), " + this);
                    }
                }
                else
                {
                    if (!self && thread.ManagedThreadId == current.ManagedThreadId)
                    {
                        self = true;
                    }

                    lix++;
                }
            }

            return self;
        }

        /// <param name="addExtra">
        /// Use extra with an increasing-detecting-thread (self).</param>
        private int GetDesiredThreadCount(bool addExtra)
        {
            // Returns a target total worker count, not a number to add; UpdateThreads keeps
            // creating threads until the registry reaches it.
            var items = QueuedWorkItemCount;
            if (items <= 0 && !addExtra)
            {
                // Not increasing and
                // No work waiting - No more threads needed.
                return 0;
            }

            var idleThreads = (m_threadList.Count - ActiveWorkerThreadCount);
            // Existing threads plus queued items, minus threads already idle, plus one when the
            // caller is itself a worker. Example: 4 threads with 1 active leaves 3 idle; with 5
            // items the target is 4 + 5 - 3 = 6, then clamped to the range, so 2 threads are
            // added.
            var additionalThreads = m_threadList.Count + items - idleThreads + (addExtra ? 1 : 0);
            additionalThreads = Math.Min(m_maximumThreadCount, Math.Max(m_minimumThreadCount, additionalThreads));
            return additionalThreads;
        }

        /// <summary>
        /// Called on Queueing item. At this moment, Threads must be alive*.
        /// (*At least we can overkill and create it "safely" (UI freeze).)
        /// </summary>
        protected void UpdateThreads()
        {
            if (QueuedWorkItemCount > 0)
            {
                // Marks new work as available; GetNextWorkItemFromQueue resets the event once the
                // queues are drained.
                SafeOps.Set(m_eventNewWorkitems);
            }

            var created = 0;
            lock (m_threadList)
            {
                // A worker that queues more work from inside its callback is busy, so the extra
                // slot keeps the new items from waiting behind it.
                var self = RemoveDeadThreads();

                // Such an object closure:
                // - access protection
                // - work queue iteration
                // - thread creation and registration
                var additionalThreads = GetDesiredThreadCount(self);
                // Rechecks the queue on every pass, so nothing is spawned once the queue is empty
                // or the target is reached.
                while (QueuedWorkItemCount > 0 && m_threadList.Count < additionalThreads)
                {
                    var thread = new Thread(WorkerThreadProc) { Name = NewThreadName(), IsBackground = true };
                    try
                    {
                        // The thread is registered before it starts, so its own CheckTerminate or
                        // OnWorkerThreadTerminated always finds it in the list.
                        m_threadList.Add(thread);
                    }
                    finally
                    {
                        thread.Start();
                        created++;
                    }
                }
            }

            if (created > 0 && SellarixThreadPool.VerboseLevel > 0 && SellarixLog.IsProfile)
            {
                SellarixLog.ReportProfile("Worker threads " + created + " (spawn), " + this);
            }
        }

        private string NewThreadName()
        {
            // Gives each worker a unique name made of the pool Name, or the type name if Name is
            // null, plus an underscore and a new GUID.
            return (Name ?? GetType().Name) + "_" + Guid.NewGuid();
        }

        /// <summary>
        /// Top-level access for Worker thread.
        /// </summary>
        protected virtual void QueueWorkItems(IEnumerable<SellarixThreadPoolWorkItemEx> workitems, SellarixThreadPoolWorkItemPriorityEx itemPriority)
        {
            // Any priority value without its own case, including Normal, goes to the normal queue.
            if (workitems == null) throw new ArgumentNullException("workitems");
            
            Queue<SellarixThreadPoolWorkItemEx> queue = m_taskQueueNormal;
            switch (itemPriority)
            {
                case SellarixThreadPoolWorkItemPriorityEx.Higher:
                    queue = m_taskQueueHigh;
                    break;

                case SellarixThreadPoolWorkItemPriorityEx.Lower:
                    queue = m_taskQueueLower;
                    break;

                case SellarixThreadPoolWorkItemPriorityEx.Lowest:
                    queue = m_taskQueueLowest;
                    break;
            }

            lock (TaskQueuesLocker)
            {
                // The enumerable is walked while TaskQueuesLocker is held, so a lazy sequence runs
                // its code under the lock; the public overloads pass a ready-made list instead.
                foreach (var item in workitems)
                {
                    queue.Enqueue(item);
                }
                // A single pulse wakes at most one thread waiting on TaskQueuesLocker; that worker
                // pulses again after dequeuing if items remain.
                Monitor.Pulse(TaskQueuesLocker);
            }
            // Called outside the queue lock so that thread creation never holds TaskQueuesLocker.
            UpdateThreads();
        }

        /// <summary>
        /// Entry point of every worker thread; the finally block unregisters the thread however
        /// WorkerThreadRun ends.
        /// </summary>
        protected void WorkerThreadProc()
        {
            try
            {
                if (SellarixThreadPool.VerboseLevel > 1 && SellarixLog.IsProfile)
                {
                    SellarixLog.ReportProfile("+Worker thread " + Thread.CurrentThread.ManagedThreadId + " (started), " + this);
                }

                Interlocked.Increment(ref _startedThreads);

                WorkerThreadRun();
            }
            finally
            {
                OnWorkerThreadTerminated(Thread.CurrentThread);
            }
        }

        /// <summary>
        /// Process work items to be processed until greater service exits or this is idle too long.
        /// </summary>
        protected void WorkerThreadRun()
        {
            try
            {
                Thread.CurrentThread.Priority = m_defaultThreadPriority;

                // Index order matters: the loop treats results 0 and 1 (shutdown or terminate) as
                // exit and 2 as work pending.
                var waits = new WaitHandle[] { SellarixPerformance.ShutdownEvent, m_terminateEvent, m_eventNewWorkitems };

                var lastWork = DateTime.UtcNow;
                // Counts this thread as active for the whole loop; WaitAny uncounts it only while
                // it waits.
                using (var activity = new ThreadActivity(this))
                {
                    while (!SellarixPerformance.IsShuttingDown)
                    {
                        try
                        {
                            var rix = activity.WaitAny(waits, DefaultWorkerWaitTimeout, 2);
                            // Indices 0 and 1 mean shutdown or Stop, so the thread leaves and the
                            // finally in WorkerThreadProc unregisters it.
                            if (rix <= 1)
                            {
                                return;
                            }

                            if (QueuedWorkItemCount > 0)
                            {
                                ProcessWorkToDo();
                                // The idle clock restarts only after a full drain, so
                                // CheckTerminate measures time since the queues were last emptied.
                                lastWork = DateTime.UtcNow;
                            }
                            else if (CheckTerminate(lastWork))
                            {
                                return;
                            }
                        }
                        catch (ThreadAbortException)
                        {
                            // Rethrown so that the outer handler resets the abort, lets the thread
                            // end quietly and keeps the loop from treating the abort as an
                            // ordinary error.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Other failures are logged and the loop continues, so one bad pass
                            // does not cost the pool a thread.
                            SellarixLog.ReportException(ex, "An unhandled exception occurred during worker thread loop");
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Cancels the abort so it is not rethrown at the end of the handler, and the
                // thread finishes normally through the finally in WorkerThreadProc.
                Thread.ResetAbort();
                SellarixLog.ReportTrace("Thread pool thread aborted.");
            }
            catch (Exception ex)
            {
                SellarixLog.ReportException(ex, "An unhandled exception occurred during worker thread run");
            }
        }

        /// <summary>
        /// Gets next work item to be handled from the queue.
        /// </summary>
        /// <returns>Next work item; or null if there is no next work item.</returns>
        protected virtual SellarixThreadPoolWorkItemEx GetNextWorkItemFromQueue()
        {
            // Dequeues in strict priority order under TaskQueuesLocker, so each item goes to
            // exactly one worker.
            SellarixThreadPoolWorkItemEx obj = null;

            lock (TaskQueuesLocker)
            {
                if (m_taskQueueHigh.Count > 0)
                {
                    obj = m_taskQueueHigh.Dequeue();
                }
                else if (m_taskQueueNormal.Count > 0)
                {
                    obj = m_taskQueueNormal.Dequeue();
                }
                else if (m_taskQueueLower.Count > 0)
                {
                    obj = m_taskQueueLower.Dequeue();
                }
                else if (m_taskQueueLowest.Count > 0)
                {
                    obj = m_taskQueueLowest.Dequeue();
                }

                // If items remain after a dequeue, one more waiting thread is woken to share the
                // backlog; otherwise the new-work event is reset so waiters stop seeing stale
                // work.
                var pulse = (obj != null) && QueuedWorkItemCount > 0;
                if (pulse)
                {
                    Monitor.Pulse(TaskQueuesLocker);
                }
                else
                {
                    m_eventNewWorkitems.Reset();
                }
            }

            return obj;
        }

        /// <summary>
        /// Runs one item at the priority it was queued with. Callback exceptions are logged and
        /// swallowed, so a failing item neither stops the drain nor kills the worker.
        /// </summary>
        private static void ProcessWorkToDo(Thread me, SellarixThreadPoolWorkItemEx work)
        {
            try
            {
                if (me.Priority != work.m_priority) { me.Priority = work.m_priority; }

                work.m_callback.Invoke(work.m_work);
            }
            catch (Exception ex)
            {
                SellarixLog.ReportException(ex, "An unhandled exception occurred during task callback");
            }
        }

        protected void ProcessWorkToDo()
        {
            var me = Thread.CurrentThread;
            try
            {
                while (true)
                {
                    // Drains until the queues report empty; items queued during the drain are
                    // picked up by the same loop.
                    var work = GetNextWorkItemFromQueue();
                    if (work == null)
                    {
                        break;
                    }

                    ProcessWorkToDo(me, work);

                    // Counted after the callback returns or its exception is logged, so failed
                    // items are counted too.
                    Interlocked.Increment(ref _processedMessages);
                }
            }
            finally
            {
                // Restores the pool's default priority, even when the drain ends in an exception,
                // because each item may have changed it.
                if (me.Priority != m_defaultThreadPriority) { me.Priority = m_defaultThreadPriority; }
            }
        }

        /// <summary>
        /// Decides whether the calling worker may retire; it returns true only after the worker has
        /// removed itself from the registry.
        /// </summary>
        private bool CheckTerminate(DateTime lastWork)
        {
            // A cheap check without the lock: queued work or a pool already at its minimum keeps
            // the worker.
            if (QueuedWorkItemCount > 0 || m_threadList.Count <= m_minimumThreadCount)
            {
                return false;
            }
            
            var now = DateTime.UtcNow;
            if (now - lastWork < MinThreadIdleTimeout)
            {
                return false;
            }
            
            lock (m_threadList)
            {
                // Rechecked under the lock because another worker may have retired or work may
                // have arrived since the first check.
                var keep = QueuedWorkItemCount > 0 || m_threadList.Count <= m_minimumThreadCount;
                if (keep)
                {
                    return false;
                }

                // Spaces retirements across the pool; a worker refused here tries again after its
                // next wait timeout.
                if (now - _lastThreadExit < MinThreadExitTimeout)
                {
                    return false;
                }

                // The worker leaves the registry while it still holds the lock, so a concurrent
                // UpdateThreads no longer counts it.
                m_threadList.Remove(Thread.CurrentThread);
                _lastThreadExit = now;
            }
            return true;
        }

        [Obsolete("Not used in 7.5.SP1, please don't call it.")]
        protected bool CheckTerminate()
        {
            return false;
        }

        protected void OnWorkerThreadTerminated(Thread terminated)
        {
            try
            {
                lock (m_threadList)
                {
                    // List.Remove simply returns false when CheckTerminate or RemoveDeadThreads
                    // already removed the thread, so the repeat is harmless.
                    m_threadList.Remove(terminated);
                }
            }
            finally
            {
                if (SellarixThreadPool.VerboseLevel > 1 && SellarixLog.IsProfile)
                {
                    SellarixLog.ReportProfile("-Worker thread " + Thread.CurrentThread.ManagedThreadId + " (stopped), " + this);
                }
            }
        }

        /// <summary>
        /// Top level overload for Queue.
        /// </summary>
        public void QueueWorkItems(IEnumerable workItems, WaitCallback callback, ThreadPriority priority, SellarixThreadPoolWorkItemPriorityEx workPriority)
        {
            // Materializes the caller's sequence into a list before any lock is taken; each object
            // becomes a work item with the same callback and thread priority.
            var buffer = new List<SellarixThreadPoolWorkItemEx>();
            foreach (var work in workItems)
            {
                buffer.Add(new SellarixThreadPoolWorkItemEx(work, callback, priority));
            }
            QueueWorkItems(buffer, workPriority);
        }

        /// <summary>
        /// Uses the pool default thread priority and the normal queue.
        /// </summary>
        public void QueueWorkItems(IEnumerable workItems, WaitCallback callback)
        {
            QueueWorkItems(workItems, callback, m_defaultThreadPriority, SellarixThreadPoolWorkItemPriorityEx.Normal);
        }

        /// <summary>
        /// Presizes the buffer from the collection count and wraps every element with the default
        /// thread priority.
        /// </summary>
        internal void QueueWorkItems<T>(WaitCallback callback, ICollection<T> workItems)
        {
            var buffer = new List<SellarixThreadPoolWorkItemEx>(workItems.Count);
            foreach (var workItem in workItems)
            {
                buffer.Add(new SellarixThreadPoolWorkItemEx(workItem, callback, m_defaultThreadPriority));
            }
            QueueWorkItems(buffer, SellarixThreadPoolWorkItemPriorityEx.Normal);
        }

        public void QueueWorkItem(object work, WaitCallback callback, ThreadPriority priority)
        {
            QueueWorkItems(new object[] { work }, callback, priority, SellarixThreadPoolWorkItemPriorityEx.Normal);
        }

        public void QueueWorkItem(object work, WaitCallback callback)
        {
            QueueWorkItems(new object[] { work }, callback, m_defaultThreadPriority, SellarixThreadPoolWorkItemPriorityEx.Normal);
        }

        /// <summary>
        /// Clears the terminate event left set by a previous Stop, so the pool can take work again;
        /// threads are still created only when work is queued.
        /// </summary>
        public void Start()
        {
            try
            {
                if (LogHelper.ThreadPooling > 0)
                {
                    if (SellarixLog.IsProfile)
                    {
                        SellarixLog.ReportProfile("Starting thread pool: " + Name);
                    }
                }

                SafeOps.Reset(m_terminateEvent);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                SellarixLog.ReportException(ex, "Error during thread pool start: " + Name);
            }
        }

        public void Stop()
        {
            try
            {
                // Every worker whose wait reports the terminate event returns from its loop.
                SafeOps.Set(m_terminateEvent);

                if (m_threadList.Count > 0)
                {
                    if (LogHelper.ThreadPooling > 0)
                    {
                        if (SellarixLog.IsProfile)
                        {
                            SellarixLog.ReportProfile("Waiting thread pool to stop: " + Name);
                        }
                    }

                    // Polls every 100 ms, pulsing all threads waiting on TaskQueuesLocker so
                    // sleeping workers wake and see the terminate event, until the registry
                    // empties or shutdown begins.
                    while (!SellarixPerformance.IsShuttingDown && m_threadList.Count > 0)
                    {
                        lock (TaskQueuesLocker)
                        {
                            Monitor.PulseAll(TaskQueuesLocker);
                        }

                        SellarixPerformance.Sleep(100, false);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                SellarixLog.ReportException(ex, "Error during thread pool stop: " + Name);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Stops the workers before closing both events they wait on; any failure is only traced,
        /// and the finally always unregisters the pool from the unique-object registry.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                Stop();

                SafeOps.Close(ref m_eventNewWorkitems);
                SafeOps.Close(ref m_terminateEvent);
            }
            catch (Exception e)
            {
                if (SellarixLog.IsTrace)
                {
                    SellarixLog.ReportTrace(SellarixLog.ExceptionMessage("Failed to dispose thread pool.", e));
                }
            }
            finally
            {
                SellarixUniqueObjects.Unregister(this);
            }
        }

        /// <summary>
        /// The finalizer runs the same path with disposing false, which includes Stop.
        /// </summary>
        ~SellarixThreadPoolEx()
        {
            Dispose(false);
        }

        public override string ToString()
        {
            // Produces text such as "threads=3 / 0..48, queue=5, starts=7 [name]" for the profile
            // log lines.
            return "threads=" + m_threadList.Count + " / " + m_minimumThreadCount + ".." + m_maximumThreadCount
                + ", queue=" + QueuedWorkItemCount
                + ", starts=" + StartedThreads + " [" + Name + "]";
        }

        bool ISellarixThreadPool.QueueUserWorkItem(WaitCallback callback, object state, ThreadPriority priority)
        {
            QueueWorkItem(state, callback, priority);
            // Queueing never reports failure here; the item always goes to the normal queue.
            return true;
        }

        /// <summary>Thread activity monitor.</summary>
        private sealed class ThreadActivity : IDisposable
        {
            private readonly SellarixThreadPoolEx _host;
            /// <summary>
            /// Counts the owning worker as active from construction until Dispose, which
            /// GetDesiredThreadCount uses to work out how many threads are idle.
            /// </summary>
            public ThreadActivity(SellarixThreadPoolEx host)
            {
                _host = host;
                Interlocked.Increment(ref host._activeThreadCount);
            }
            private int QueuedWorkItemCount { get { return _host == null ? 0 : _host.QueuedWorkItemCount; } }

            public void Dispose()
            {
                Interlocked.Decrement(ref _host._activeThreadCount);
            }

            /// <summary>
            /// Returns 0 during shutdown, which makes the worker exit, and returns the queued index
            /// at once when work is already waiting. Otherwise it uncounts this thread as active
            /// for the duration of the host wait.
            /// </summary>
            public int WaitAny(WaitHandle[] waiters, int ms, int queued)
            {
                if (SellarixPerformance.IsShuttingDown) { return 0; }
                // -We would like pop-up queued item first before idle count.
                // -This only fixes where queue wasn't empty on entry down below.
                if (QueuedWorkItemCount > 0) { return queued; }

                var decremented = -1;
                try
                {
                    // The decrement is recorded so the finally restores the active count only when
                    // it actually happened.
                    decremented = Interlocked.Decrement(ref _host._activeThreadCount);
                    return SellarixThreadPoolExtensions.WaitWorkerRequest(_host, _host.TaskQueuesLocker, _host.m_terminateEvent, ms, WakeStepWaitMilliseconds, queued);
                }
                finally
                {
                    if (decremented != -1) { Interlocked.Increment(ref _host._activeThreadCount); }
                }
            }
        }
    }
}
