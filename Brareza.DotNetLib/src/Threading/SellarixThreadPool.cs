using System;
using System.Threading;
using System.Collections;
using Brareza.DotNetLib.Logging;

using System.Linq;
using System.Security.AccessControl;

namespace Brareza.DotNetLib.Threading
{
    /// <summary>
    /// Runs queued callbacks on background threads. Threads are spawned only while work is queued,
    /// and a worker leaves after a long idle period. Exits are throttled so the thread count stays
    /// within the minimum and maximum.
    /// </summary>
    public class SellarixThreadPool : ISellarixThreadPool, ISellarixUnique, IDisposable
	{
        /// <summary>
        /// A worker wakes at least every 10 s when nothing signals it, so the idle-exit check below
        /// gets a chance to run.
        /// </summary>
        private const int DefaultWorkerWaitTimeout = 10 * 1000;
        private const int WakeStepWaitMilliseconds = 1000;
        
        internal static int VerboseLevel
        {
            get
            {
                return LogHelper.ThreadPooling;
            }
        }


        /// <summary>
        /// Across the whole pool, at most one idle thread leaves every 250 ms.
        /// </summary>
        readonly static TimeSpan MinThreadExitTimeout = TimeSpan.FromMilliseconds(250);
        /// <summary>
        /// A worker may leave only after 60 s without processing any work.
        /// </summary>
        readonly static TimeSpan MinThreadIdleTimeout = TimeSpan.FromSeconds(60);

        internal const int DefaultMaximumThreadCount = 48;

        /// <summary>
        /// Counts the owning thread as active for the whole loop, except while it is blocked inside
        /// WaitAny. ActiveWorkerThreadCount therefore means workers that are busy rather than
        /// waiting.
        /// </summary>
        private sealed class ThreadActivity : IDisposable
        {
            readonly SellarixThreadPool _host;

            public ThreadActivity(SellarixThreadPool host)
            {
                _host = host;
                Interlocked.Increment(ref host._activeThreadCount);
            }

            private int QueuedWorkItemCount
            {
                get
                {
                    if (_host == null) return 0;

                    return _host.m_taskQueue.Count;
                }
            }

            public void Dispose()
            {
                Interlocked.Decrement(ref _host._activeThreadCount);
            }

            public int WaitAny(WaitHandle[] waiters, int ms, int queued)
            {
                // Returning 0 during shutdown makes the caller's loop exit, since any result of 1
                // or below ends it.
                if (SellarixPerformance.IsShuttingDown) return 0;
                // When work is already queued, the caller gets its "queued" index without waiting,
                // so items enqueued between two waits are never slept through.
                if (QueuedWorkItemCount > 0) return queued;

                int activateAfterWait = -1;
                try
                {
                    // The count is decremented before blocking so that a thread spawn during the
                    // wait sees this thread as idle. The result is at least 0 because this
                    // thread's own increment is still counted, so the finally always restores the
                    // count, even if the wait throws.
                    activateAfterWait = Interlocked.Decrement(ref _host._activeThreadCount);
                    return _host.WaitWorkerRequest(_host.TaskQueuesLocker, _host.m_terminateEvent, ms, WakeStepWaitMilliseconds, queued);
                }
                finally
                {
                    if (activateAfterWait != -1)
                    {
                        Interlocked.Increment(ref _host._activeThreadCount);
                    }
                }
            }
        }
        /// <summary>
        /// Volatile because the property setters write these values while workers read them without
        /// a lock.
        /// </summary>
        protected volatile int m_minimumThreadCount = 0;
        protected volatile int m_maximumThreadCount = DefaultMaximumThreadCount;
        [System.Obsolete("Not in use since 7.5. Please use the lock object \"m_taskQueue\" instead.")]
        protected System.Threading.Mutex m_accessTaskQueue= null;
        [System.Obsolete("Not in use since 7.5. Please use the lock object \"m_threadList\" instead.")]
        protected System.Threading.Mutex m_accessThreadList= null;
        [System.Obsolete("Not used in 7.5.SP1 ('Queue' menthods will wake engine automatically)")]
        protected System.Threading.AutoResetEvent m_newTaskEvent = new AutoResetEvent(false);
        /// <summary>
        /// Manual reset, so a single Set by Stop stays visible to every worker.
        /// </summary>
        protected System.Threading.ManualResetEvent m_terminateEvent = new ManualResetEvent(false);
        protected System.Collections.ArrayList m_threadList = new ArrayList();
        protected System.Collections.Queue m_taskQueue = new Queue();
        protected ThreadPriority m_defaultThreadPriority = System.Threading.ThreadPriority.Normal;
        // Exiting too often would force re-spawning due to high spikes in the job queue.
        // Therefore we hold the exit timestamp and we allow an exit only once per MinThreadExitTimeout.
        DateTime _lastThreadExit = DateTime.MinValue; 

		/// <summary>
		/// Constructing the pool starts no thread, because threads spawn only for queued work. A
		/// minimum of 1 only keeps the last worker from idling out.
		/// </summary>
		static protected SellarixThreadPool g_globalThreadPool = new SellarixThreadPool(1,DefaultMaximumThreadCount,ThreadPriority.Normal) {Name = "SellarixGlobalThreadPool"};

        public static SellarixThreadPool GlobalThreadPool
        {
            get { return g_globalThreadPool; }
        }

        public SellarixThreadPool()
            : this(0, DefaultMaximumThreadCount, ThreadPriority.Normal)
        {
        }

        public SellarixThreadPool(int minThreads, int maxThreads)
            : this(minThreads, maxThreads, ThreadPriority.Normal)
        {
        }

		public SellarixThreadPool( int minThreads, int maxThreads, ThreadPriority defaultThreadPriority )
		{
			m_maximumThreadCount = maxThreads;
			m_minimumThreadCount = minThreads;
			m_defaultThreadPriority = defaultThreadPriority;
			UpdateThreads( false );
            SellarixUniqueObjects.Register(this);
        }

        public string Name { get; set; }

		// This method removes any dead threads listed in the thread list.  It returns whether
		// the current thread is still listed.
		private bool RemoveDeadThreads()
        {
            if (m_threadList.Count <= 0)
            {
                return false;
            }
            bool me = false;
            Thread current = Thread.CurrentThread;
            for (int idx = 0; idx < m_threadList.Count; )
            {
                Thread thread = m_threadList[idx] as Thread;
                // A thread that has been added but not yet started is Unstarted, not Stopped, so
                // it is kept.
                if (null == thread || thread.ThreadState == ThreadState.Stopped)
                {
                    m_threadList.RemoveAt(idx);
                    if( 0 < VerboseLevel && SellarixLog.IsProfile )
                    {
                        SellarixLog.ReportProfile("-Worker thread: " + (thread != null ? thread.ManagedThreadId : -1) + " (dead), " + this);
                    }
                    // RemoveAt shifts the next entry into idx, so idx is not advanced.
                    continue;
                }
                if (!me && thread.ManagedThreadId == current.ManagedThreadId)
                {
                    me = true; // i'm awake, at least
                }
                idx++;
            }
			return me;
		}

		// This internal method returns the number of threads that should be running, active or waiting.
		// This does not check to see how many are currently running
        private int GetDesiredThreadCount(bool addExtra)
        {
            // With an empty queue and no extra thread requested, the result is 0 and the minimum
            // is ignored; UpdateThreads also spawns nothing without queued work.
            int idle = QueuedWorkItemCount;
            if (idle <= 0 && !addExtra)
            {
                return 0;
            }
            // activeCount holds the number of listed threads that are not currently active, i.e.
            // the waiting ones.
            int activeCount = m_threadList.Count - ActiveWorkerThreadCount;
            // For example, 4 listed threads with 1 active gives 3 waiting. With 5 items queued,
            // the result is 4 + (5 − 3) = 6, plus 1 when addExtra is set.
            int retVal = m_threadList.Count + (idle - activeCount) + (addExtra ? 1 : 0); // new + 1 active session;
            // Max is applied before Min, so when the minimum exceeds the maximum the maximum wins:
            // min 8 and max 4 give 4.
            retVal = Math.Min(m_maximumThreadCount, Math.Max(m_minimumThreadCount, retVal));
            return retVal;
        }

        long _processedMessages = 0;

        public long ProcessedMessages
        {
            get { return Interlocked.Read(ref _processedMessages); }
        }

        long _startedThreads = 0;

        internal long StartedThreads
        {
            get { return Interlocked.Read(ref _startedThreads); }
        }

        int _activeThreadCount = 0;

        internal int ActiveWorkerThreadCount
        {
            get { return _activeThreadCount; }
        }

        public int CurrentWorkerThreadCount
        {
            get { return m_threadList.Count; }
        }

        public virtual int QueuedWorkItemCount
        {
            get { return m_taskQueue.Count; }
        }

		public int QueuedWorkItems
		{
			get { return m_taskQueue.Count; }
		}

		public  int MinimumThreadCount
		{
			get { return m_minimumThreadCount; }
			set {m_minimumThreadCount = value;}
        }

		public  int MaximumThreadCount
		{
			get { return m_maximumThreadCount; }
			set { m_maximumThreadCount = value; }
		}		

		// This method spawns new threads based on the number of queued work items, and the current maximum and minimum thread count.
		protected void UpdateThreads( bool bAddExtra )
		{
            int newThreads = 0;
            lock (m_threadList)
			{
				bool bUpdateThreads;
				// Take out any dead threads from the list, and update
				// bUpdateThreads whether or not the current thread is still listed
                bUpdateThreads = RemoveDeadThreads();

                int desiredThreadCnt = GetDesiredThreadCount(bAddExtra || bUpdateThreads);
				// Create new threads based on what we discovered
                while (QueuedWorkItemCount > 0 && m_threadList.Count < desiredThreadCnt)
                {
                    Thread thread = new Thread(WorkerThreadProc) {Name = this.NewThreadName(), IsBackground = true};
                    
                    // The thread is listed before it starts, so it can never finish and try to
                    // remove itself before it has been added.
                    try
                    {
                        m_threadList.Add(thread);
                    }
                    finally
                    {
                        thread.Start();
                        newThreads++;
                    }
                }
			}
            if (newThreads > 0 && 0 < VerboseLevel && SellarixLog.IsProfile)
            {
                SellarixLog.ReportProfile("Worker threads " + newThreads + " (spawn), " + this);
            }
        }

        private string NewThreadName()
        {
            return (Name ?? GetType().Name) + "_" + Guid.NewGuid();
        }

        public void QueueWorkItems(ArrayList workItemList)
        {
            lock (TaskQueuesLocker)
            {
                foreach( Object work in workItemList )
                {
                    m_taskQueue.Enqueue(work);
                }
                // One pulse covers the whole batch. The woken worker drains the queue, and each
                // dequeue passes the pulse on while items remain.
                System.Threading.Monitor.Pulse( m_taskQueue );
            }
            // Called after the queue lock is released, so the two locks are not nested here.
            UpdateThreads(false);
        }

        /// <summary>
        /// The queue object itself is the monitor for every Enqueue, Dequeue and Pulse, and it is
        /// what WaitWorkerRequest waits on.
        /// </summary>
        private object TaskQueuesLocker
        {
            get { return m_taskQueue; }
        }

        // Queues up a new work item
        protected void QueueWorkItem( SellarixThreadPoolWorkItem workitem )
		{
            lock (TaskQueuesLocker)
            {
                m_taskQueue.Enqueue(workitem);
                System.Threading.Monitor.Pulse( m_taskQueue );
            }
            UpdateThreads(false);
		}
        
        // Queues up a new work item with default thread priority
		public void QueueWorkItem( WaitCallback callback, object work )
		{
			QueueWorkItem( new SellarixThreadPoolWorkItem( work, callback, m_defaultThreadPriority ) );
		}

        // Queues up a new work item with specified thread priority
        public void QueueWorkItem(WaitCallback callback, object work, ThreadPriority priority)
		{
			QueueWorkItem( new SellarixThreadPoolWorkItem( work, callback, priority ) );
		}

		// --------- THREAD PROCESSING ---------

		// Processes work. One of these gets spawned per thread. It
		// waits for a new task to arrive and then processes it.
		protected void WorkerThreadProc()
		{
            try
            {
                if (1 < VerboseLevel && SellarixLog.IsProfile)
                {
                    SellarixLog.ReportProfile("+Worker thread " + Thread.CurrentThread.ManagedThreadId + " (started), " + this);
                }
                Interlocked.Increment(ref _startedThreads);
                WorkerThreadRun();
            }
            finally
            {
                // Runs even when the loop throws, so Stop's wait for an empty thread list can
                // complete.
                OnWorkerThreadTerminated(Thread.CurrentThread);
            }
		}

		protected void WorkerThreadRun()
        {
            try
            {
                Thread me = Thread.CurrentThread;
                me.Priority = m_defaultThreadPriority;
                WaitHandle[] waiters = new WaitHandle[3] { SellarixPerformance.ShutdownEvent, m_terminateEvent, m_newTaskEvent };
                int delay = DefaultWorkerWaitTimeout;
                DateTime lastWork = DateTime.UtcNow;
                using (var activity = new ThreadActivity(this))
                {
                    while (!SellarixPerformance.IsShuttingDown)
                    {
                        try
                        {
                            int ret;
                            // Wait for anything to happen for the certain amount of time
                            ret = activity.WaitAny(waiters, delay, 2);
                            // Results 0 and 1 mean shutdown or terminate, matching the waiters
                            // order. Any higher result leads to the queue check, and from there to
                            // the idle-exit test.
                            if (ret <= 1)
                            {
                                break;
                            }
                            if( QueuedWorkItemCount > 0 )
                            {
                                ProcessWorkToDo();
                                // The idle clock restarts only after real work has been done; a
                                // wake with nothing to do leaves it unchanged.
                                lastWork = DateTime.UtcNow;
                            }
                            else if (this.CheckTerminate(lastWork))
                            {
                                // terminate by idle timeout
                                break;
                            }
                        }
                        catch (System.Threading.ThreadAbortException )
                        {
                            // Rethrown so the per-iteration handler does not swallow the abort and
                            // keep looping.
                            throw;
                        }
                        catch (System.Exception e)
                        {
                            SellarixLog.ReportException(e, "An unhandled exception occurred during worker thread loop");
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                SellarixLog.ReportTrace("Thread pool thread aborted");
            }
            catch (Exception e)
            {
                SellarixLog.ReportException(e, "An unhandled exception occurred during worker thread run");
            }
		}

        // This is the first phase of the processing model.  A work item is extracted from the work queue, under lock
        // protection.
        protected virtual SellarixThreadPoolWorkItem GetNextWorkItemFromQueue()
        {
            // This unlocked check only avoids taking the lock on an empty queue. The count is
            // checked again under the lock, because another worker may have dequeued in between.
            if (m_taskQueue.Count <= 0)
            {
                return null;
            }
            lock (TaskQueuesLocker)
            {
                // Every queued object must be a SellarixThreadPoolWorkItem. Anything else makes
                // this cast throw after the item has already left the queue.
                SellarixThreadPoolWorkItem retVal = m_taskQueue.Count > 0 ? (SellarixThreadPoolWorkItem)m_taskQueue.Dequeue() : null;
                if (retVal != null && m_taskQueue.Count > 0)
                {
                    System.Threading.Monitor.Pulse(m_taskQueue);
                }
                return retVal;
            }
        }

        // This method wraps the callbacks provided by the work items.  This method sets priority at launch,
        // then calls the registered callback.  Any execption from the callback is caught and reported
        private static void ProcessWorkToDo(Thread me, SellarixThreadPoolWorkItem work)
        {
            try
            {
                // Priority is changed per item, but it is restored only once, after the whole
                // drain.
                if (me.Priority != work.m_priority)
                {
                    me.Priority = work.m_priority;
                }
                work.m_callback(work.m_work);
            }
            catch (Exception e)
            {
                SellarixLog.ReportException(e, "An unhandled exception occurred during task callback");
            }
        }

        // This method should only be called when a new queued workitem is awaiting processing.  It loops through the 
        // queued work items.  For each loop, it gets the next item from the queue under lock protection.  Any exception
        // from a callback is caught and reported, then processing resumes.
        protected void ProcessWorkToDo()
        {
            Thread me = Thread.CurrentThread;
            try
            {
                for (; ; )
                {
                    SellarixThreadPoolWorkItem work = this.GetNextWorkItemFromQueue();
                    if( null == work )
                    {
                        break;
                    }
                    ProcessWorkToDo(me, work);
                    // Counted even when the callback threw, because ProcessWorkToDo(me, work)
                    // catches and reports the exception.
                    Interlocked.Increment(ref this._processedMessages);
                }
            }
            finally
            {
                if (me.Priority != m_defaultThreadPriority)
                {
                    me.Priority = m_defaultThreadPriority;
                }
            }
        }

        // This method is called by the worker threads when their wait expires. It will check
        // for the queue with a short lock and then for the thread list. If all criteria are fulfilled
        // then the thread removes itself from the pool and reports that it should terminate.
        private bool CheckTerminate(DateTime lastWork)
        {
            // A cheap check without the lock, repeated under the lock. A worker never leaves while
            // work is queued or while the list is at or below the minimum.
            if (this.QueuedWorkItemCount > 0 ||  m_threadList.Count <= this.m_minimumThreadCount)
            {
                return false;
            }
            DateTime current = DateTime.UtcNow;
            // For example, last work at 10:00:00 checked at 10:00:59 keeps the thread; the check
            // at 10:01:00 may let it go.
            if( current - lastWork < MinThreadIdleTimeout )
            {
                return false;
            }
            lock (m_threadList)
            {
                // double check
                if ( this.QueuedWorkItemCount > 0 || m_threadList.Count <= this.m_minimumThreadCount )
                {
                    return false;
                }
                // If one thread left at t, a second one cannot leave before t + 250 ms and keeps
                // waiting.
                if (current - _lastThreadExit < MinThreadExitTimeout)
                {
                    // we don't want to cause a spike due to too many terminations and then the next
                    // plug job coming shortly (that would lead into instantly re-spawning again)
                    return false;
                }
                // remove the thread from the pool
                m_threadList.Remove(Thread.CurrentThread);
                _lastThreadExit = current;
            }
            return true;
        }

        [System.Obsolete("Not used in 7.5.SP1, please don't call it.")]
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
                    m_threadList.Remove(terminated);
                }
            }
            finally
            {
                if (1 < VerboseLevel && SellarixLog.IsProfile)
                {
                    SellarixLog.ReportProfile("-Worker thread " + Thread.CurrentThread.ManagedThreadId + " (stopped), " + this);
                }
            }
        }

        // This method does not really abort a thread, which must be done through thread.Abort, but we are no longer using
        // Abort. It just sets m_terminateEvent, which should get any threads out of their wait conditions.
        public void Stop()
        {
            try
            {
                // While threads remain and shutdown has not started, the queue monitor is pulsed
                // every 100 ms so that waiting workers notice the event. A pool worker calling
                // this stays listed itself, so the loop then ends only at shutdown.
                SafeOps.Set(m_terminateEvent);
                while( !SellarixPerformance.IsShuttingDown && // wait until services shutdown
                        m_threadList.Count > 0 ) // wait until all threads terminated
                {
                    lock( TaskQueuesLocker ) // to be sure, but necessary when they are waking
                    {
                        Monitor.PulseAll( TaskQueuesLocker );
                    }
                    SellarixPerformance.Sleep( 100, false );
                }
            }
            catch (Exception e)
            {
                SellarixLog.ReportTrace(SellarixLog.ExceptionMessage("Failed to stop thread pool thread.", e));
            }
        }

        public void Dispose()
        {
            try
            {
                this.Dispose(true);
            }
            finally
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// disposing is ignored: the finalizer path performs the same full Stop and closes the same
        /// events. Unregister always runs.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                try
                {
                    this.Stop();
                }
                finally
                {
                    SafeOps.Close(ref m_newTaskEvent);
                    SafeOps.Close(ref m_terminateEvent);
                }
            }
            catch (Exception e)
            {   // we can't throw because this is typically a finalizer which should not throw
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

        ~SellarixThreadPool()
		{
            this.Dispose(false);
        }

		public override string ToString()
		{
			return "threads=" + m_threadList.Count + " / " + m_minimumThreadCount + ".." + m_maximumThreadCount + ", queue=" + QueuedWorkItems + ", starts=" + StartedThreads + " [" + Name + "]";
		}

        #region ISellarixUnique Members

        public Guid UniqueId { get; set; }

        #endregion

        #region ISellarixThreadPool Members

        // added for compatibility
        bool ISellarixThreadPool.QueueUserWorkItem(WaitCallback callback, object state, ThreadPriority priority)
        {
            // Items are never refused, so this always reports true.
            this.QueueWorkItem(callback, state, priority);
            return true;
        }
        #endregion



    }
}
