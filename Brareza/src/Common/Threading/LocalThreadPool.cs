using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using Brareza.Profiling.Threading;

namespace Brareza.Common.Threading
{
    // A pool of its own worker threads over one queue: FixedWorkerThreadCount threads stay for the
    // pool's life, more are started while requests wait (up to MaxWorkerThreadCount) and leave after
    // idleTimeoutMilliseconds without work. With maxQueueSize > 0 a caller blocks while the queue is full.
    public class LocalThreadPool : ISynchronizeInvoke, ISmpThreadPool, IDisposable
    {
        public const int DefaultMinWorkerThreads = 0;
        public const int DefaultMaxWorkerThreads = 4;
        public const int DefaultIdleTimeout = 60000;

        private readonly object _sync = new object();
        private readonly LinkedList<UserWorkItem> _queue = new LinkedList<UserWorkItem>();
        private readonly ThreadPoolWorkers<LocalThreadPoolWorkerState, UserWorkItem> _workers = new ThreadPoolWorkers<LocalThreadPoolWorkerState, UserWorkItem>();
        private readonly bool _propagateExecutionContext;
        private LocalThreadPoolWorkerCallback _workerStartCallback;
        private LocalThreadPoolWorkerCallback _workerStopCallback;
        private string _name;
        private int _fixedWorkerThreadCount;
        private int _maxWorkerThreadCount = 1;
        private int _idleTimeoutMilliseconds = DefaultIdleTimeout;
        private int _maxQueueSize = -1;
        private int _idleWorkers;
        private int _workerSequence;
        private bool _closed;

        public LocalThreadPool(string name, int fixedWorkerThreads, int fixedWorkerThreadsPerCpu, int maxWorkerThreadCount, int maxWorkerThreadCountPerCpu, int idleTimeoutMilliseconds)
            : this(name, fixedWorkerThreads, fixedWorkerThreadsPerCpu, maxWorkerThreadCount, maxWorkerThreadCountPerCpu, idleTimeoutMilliseconds, -1, null, null, true, false)
        {
        }

        public LocalThreadPool(string name, int fixedWorkerThreads, int fixedWorkerThreadsPerCpu, int maxWorkerThreadCount, int maxWorkerThreadCountPerCpu, int idleTimeoutMilliseconds, int maxQueueSize,
            LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback, bool initialise, bool propagateExecutionContext)
        {
            _propagateExecutionContext = propagateExecutionContext;
            if (initialise)
            {
                int min, max;
                GetThreadingMinMax(fixedWorkerThreads, fixedWorkerThreadsPerCpu, maxWorkerThreadCount, maxWorkerThreadCountPerCpu, out min, out max);
                Initialise(ref name, ref min, ref max, ref idleTimeoutMilliseconds, ref maxQueueSize, workerStartCallback, workerStopCallback);
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public int FixedWorkerThreadCount
        {
            get { return _fixedWorkerThreadCount; }
        }

        public int MaxWorkerThreadCount
        {
            get { return _maxWorkerThreadCount; }
        }

        public int CurrentWorkerThreadCount
        {
            get { lock (_sync) return _workers.Count; }
        }

        public bool InvokeRequired
        {
            get { return !IsWorkerThread; }
        }

        private bool IsWorkerThread
        {
            get
            {
                lock (_sync)
                    return _workers.Find(Thread.CurrentThread) != null;
            }
        }

        // The per-CPU values add threads for each processor beyond the first; the sums stop at int.MaxValue.
        protected static void GetThreadingMinMax(int min, int minPerCpu, int max, int maxPerCpu, out int fMin, out int fMax)
        {
            int extraCpus = Math.Max(0, ProfilingPerformance.CurrentProcessorCount - 1);
            fMin = (int)Math.Min(int.MaxValue, Math.Max(0, min) + (long)Math.Max(0, minPerCpu) * extraCpus);
            fMax = (int)Math.Min(int.MaxValue, Math.Max(0, max) + (long)Math.Max(0, maxPerCpu) * extraCpus);
        }

        protected void Initialise(ref string name, ref int minThreads, ref int maxThreads, ref int idleTimeout, ref int maxQueueSize,
            LocalThreadPoolWorkerCallback workerStartCallback, LocalThreadPoolWorkerCallback workerStopCallback)
        {
            if (string.IsNullOrEmpty(name))
                name = GetType().Name;
            minThreads = Math.Max(0, minThreads);
            maxThreads = Math.Max(Math.Max(1, minThreads), maxThreads);
            if (idleTimeout <= 0)
                idleTimeout = DefaultIdleTimeout;
            if (maxQueueSize <= 0)
                maxQueueSize = -1;
            lock (_sync)
            {
                _name = name;
                _fixedWorkerThreadCount = minThreads;
                _maxWorkerThreadCount = maxThreads;
                _idleTimeoutMilliseconds = idleTimeout;
                _maxQueueSize = maxQueueSize;
                _workerStartCallback = workerStartCallback;
                _workerStopCallback = workerStopCallback;
                _closed = false;
                if (_workers.Count < minThreads)
                    SpawnWorker(minThreads - _workers.Count, EWorkerReason.LocalThreadPool_Fixed);
            }
        }

        public static bool CheckedSleep(int milliseconds, bool throwOnShutdown)
        {
            return ProfilingPerformance.Sleep(milliseconds, throwOnShutdown);
        }

        public bool QueueUserWorkItem(WaitCallback waitCallback)
        {
            return QueueUserWorkItem(waitCallback, null, _propagateExecutionContext, false, false);
        }

        public bool QueueUserWorkItem(WaitCallback waitCallback, object state)
        {
            return QueueUserWorkItem(waitCallback, state, _propagateExecutionContext, false, false);
        }

        public bool QueueUserWorkItem(WaitCallback waitCallback, object state, bool propagateExecutionContext)
        {
            return QueueUserWorkItem(waitCallback, state, propagateExecutionContext, false, false);
        }

        public bool QueueUserWorkItem(WaitCallback waitCallback, object state, bool propagateExecutionContext, bool isRequeue)
        {
            return QueueUserWorkItem(waitCallback, state, propagateExecutionContext, isRequeue, false);
        }

        // A requeued item (or one queued from a worker) never waits for room, so a worker cannot
        // block on its own full queue; highPriority puts the item at the head of the queue.
        public bool QueueUserWorkItem(WaitCallback waitCallback, object state, bool propagateExecutionContext, bool isRequeue, bool highPriority)
        {
            if (waitCallback == null)
                throw new ArgumentNullException("waitCallback");
            return Enqueue(new UserWorkItem(waitCallback, state, propagateExecutionContext ? ExecutionContext.Capture() : null), isRequeue, highPriority);
        }

        public virtual IAsyncResult BeginInvoke(Delegate d, object[] parameters, AsyncCallback callback, object state)
        {
            if (d == null)
                throw new ArgumentNullException("d");
            UserWorkItem item = new UserWorkItem(d, parameters, callback, state, _propagateExecutionContext ? ExecutionContext.Capture() : null);
            if (!Enqueue(item, false, false))
                throw new ObjectDisposedException(_name);
            return item;
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return BeginInvoke(method, args, null, null);
        }

        public virtual object EndInvoke(IAsyncResult asyncResult)
        {
            UserWorkItem item = asyncResult as UserWorkItem;
            if (item == null)
                throw new ArgumentException("Not a request of this pool", "asyncResult");
            return item.GetResult();
        }

        public object Invoke(Delegate method, params object[] args)
        {
            if (InvokeRequired)
                return EndInvoke(BeginInvoke(method, args, null, null));
            // On one of this pool's own workers the call runs at once, as waiting would block it.
            UserWorkItem item = new UserWorkItem(method, args, null, null, null);
            item.Execute();
            return item.GetResult();
        }

        private bool Enqueue(UserWorkItem item, bool isRequeue, bool highPriority)
        {
            bool fromWorker = IsWorkerThread;
            lock (_sync)
            {
                while (!_closed && !isRequeue && !fromWorker && _maxQueueSize > 0 && _queue.Count >= _maxQueueSize)
                    Monitor.Wait(_sync);
                if (_closed)
                    return false;
                if (highPriority)
                    _queue.AddFirst(item);
                else
                    _queue.AddLast(item);
                if (_idleWorkers < _queue.Count && _workers.Count < _maxWorkerThreadCount)
                    SpawnWorker(1, EWorkerReason.LocalThreadPool_QueueGrowth);
                Monitor.PulseAll(_sync);
            }
            return true;
        }

        public virtual void ClearQueue()
        {
            List<UserWorkItem> removed;
            lock (_sync)
            {
                removed = new List<UserWorkItem>(_queue);
                _queue.Clear();
                Monitor.PulseAll(_sync);
            }
            foreach (UserWorkItem item in removed)
                item.Cancel(new OperationCanceledException("The queue of " + _name + " was cleared"));
        }

        protected virtual void AbortAllThreads()
        {
            LocalThreadPoolWorkerState[] workers;
            lock (_sync)
            {
                _closed = true;
                workers = _workers.ToArray();
                Monitor.PulseAll(_sync);
            }
            ClearQueue();
            foreach (LocalThreadPoolWorkerState worker in workers)
                WorkerThreadStop(ref worker.State);
        }

        public void Dispose()
        {
            AbortAllThreads();
        }

        protected virtual void SpawnWorker(int threadCount, EWorkerReason reason)
        {
            lock (_sync)
            {
                for (int i = 0; i < threadCount; i++)
                {
                    LocalThreadPoolWorkerState worker = new LocalThreadPoolWorkerState();
                    worker.Thread = CreateWorkerThread(_name + " #" + (++_workerSequence), WorkerProc);
                    _workers.Add(worker);
                    worker.Thread.Start(worker);
                }
            }
        }

        protected virtual Thread CreateWorkerThread(string name, ParameterizedThreadStart threadStart)
        {
            return new Thread(threadStart) { Name = name, IsBackground = true };
        }

        private void WorkerProc(object parameter)
        {
            LocalThreadPoolWorkerState worker = (LocalThreadPoolWorkerState)parameter;
            try
            {
                WorkerThreadStart(worker, ref worker.State);
                UserWorkItem req;
                while ((req = NextRequest(worker)) != null)
                {
                    worker.Request = req;
                    worker.RequestStartUtc = DateTime.UtcNow;
                    try
                    {
                        ExecuteWorkerRequest(worker, req);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(_name + ": request failed: " + ex);
                        if (!req.IsCompleted)
                            req.Cancel(ex);
                    }
                    worker.Request = null;
                    CollectStatistics(worker);
                }
            }
            finally
            {
                lock (_sync)
                    _workers.Remove(worker);
                WorkerThreadFinish(worker);
            }
        }

        // Null once the pool closes, or when an extra worker stayed idle for the idle timeout.
        private UserWorkItem NextRequest(LocalThreadPoolWorkerState worker)
        {
            lock (_sync)
            {
                while (_queue.Count == 0)
                {
                    if (_closed)
                        return null;
                    _idleWorkers++;
                    bool signalled = Monitor.Wait(_sync, _idleTimeoutMilliseconds);
                    _idleWorkers--;
                    if (!signalled && _queue.Count == 0 && _workers.Count > _fixedWorkerThreadCount)
                    {
                        _workers.Remove(worker);
                        return null;
                    }
                }
                UserWorkItem req = _queue.First.Value;
                _queue.RemoveFirst();
                Monitor.PulseAll(_sync);
                return req;
            }
        }

        protected virtual void WorkerThreadStart(LocalThreadPoolWorkerState worker, ref object state)
        {
            if (_workerStartCallback != null)
                _workerStartCallback(worker);
        }

        protected virtual void WorkerThreadFinish(LocalThreadPoolWorkerState worker)
        {
            if (_workerStopCallback != null)
                _workerStopCallback(worker);
        }

        protected virtual void WorkerThreadStop(ref object state)
        {
        }

        protected virtual void CollectStatistics(LocalThreadPoolWorkerState worker)
        {
            worker.ProcessedCount++;
        }

        protected virtual void ExecuteWorkerRequest(LocalThreadPoolWorkerState worker, UserWorkItem req)
        {
            ExecuteUserWorkItem(req);
            if (req.Exception != null)
                Trace.WriteLine(_name + ": work item failed: " + req.Exception);
        }

        protected virtual void ExecuteUserWorkItem(UserWorkItem workItem)
        {
            workItem.Execute();
        }
    }
}
