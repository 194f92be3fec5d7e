using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Brareza.Profiling.Threading;

namespace Brareza.Common.Threading
{
    // A pool that keeps minThreadCount ("eco") workers, grows to maxThreadCount while requests wait,
    // slows callers for up to queueBlockMilliseconds while maxQueueSizeUntilBlock requests wait, and
    // on each housekeeping pass reloads its settings, reports and aborts requests that outrun
    // killTimeoutMilliseconds.
    public class BalancedThreadPool : ISmpThreadPool
    {
        public const int DefaultIdleTimeout = 60000;

        protected int minThreadCount;
        protected int maxThreadCount;
        protected int maxQueueSizeUntilBlock = -1;
        protected int queueBlockMilliseconds = 500;
        protected int idleTimeoutMilliseconds = DefaultIdleTimeout;
        protected int killTimeoutMilliseconds = -1;
        protected int traceMask;
        protected readonly TimeoutCheck TraceCheck = new TimeoutCheck(30 * TimeSpan.TicksPerSecond, false);
        protected readonly TimeoutCheck HouseKeepingCheck = new TimeoutCheck(30 * TimeSpan.TicksPerSecond, true);
        protected readonly Queue<BalancedThreadPoolWorkerRequest> reqQueue = new Queue<BalancedThreadPoolWorkerRequest>();
        protected readonly ThreadPoolWorkers<BalancedThreadPoolWorkerState, BalancedThreadPoolWorkerRequest> ActiveWorkers = new ThreadPoolWorkers<BalancedThreadPoolWorkerState, BalancedThreadPoolWorkerRequest>();
        protected readonly SpeedCalculator SpeedCalc = new SpeedCalculator();

        private readonly bool _revertPriorities;
        private int _workerCount;
        private int _idleWorkers;
        private int _workerSequence;

        public BalancedThreadPool(string name, string baseCoreSetting, bool revertPriorities, int ecoThreadCount, int ecoThreadCountPerCpu, int maxThreadCount, int maxThreadCountPerCpu)
        {
            Name = string.IsNullOrEmpty(name) ? GetType().Name : name;
            BaseCoreSettingName = baseCoreSetting;
            _revertPriorities = revertPriorities;
            long extraCpus = Math.Max(0, ProfilingPerformance.CurrentProcessorCount - 1);
            minThreadCount = (int)Math.Min(int.MaxValue, Math.Max(0, ecoThreadCount) + Math.Max(0, ecoThreadCountPerCpu) * extraCpus);
            this.maxThreadCount = (int)Math.Min(int.MaxValue, Math.Max(Math.Max(1, minThreadCount), maxThreadCount + Math.Max(0, maxThreadCountPerCpu) * extraCpus));
        }

        public string Name { get; private set; }

        public string BaseCoreSettingName { get; private set; }

        public bool QueueUserWorkItem(WaitCallback callback, object state)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");
            BalancedThreadPoolWorkerRequest req = new BalancedThreadPoolWorkerRequest(callback, state, null);
            bool fromWorker;
            lock (ActiveWorkers)
                fromWorker = ActiveWorkers.Find(Thread.CurrentThread) != null;
            lock (reqQueue)
            {
                DateTime until = DateTime.UtcNow.AddMilliseconds(Math.Max(0, queueBlockMilliseconds));
                while (!fromWorker && maxQueueSizeUntilBlock > 0 && reqQueue.Count >= maxQueueSizeUntilBlock)
                {
                    TimeSpan left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        break;
                    Monitor.Wait(reqQueue, left);
                }
                reqQueue.Enqueue(req);
                if (_idleWorkers < reqQueue.Count && _workerCount < maxThreadCount)
                    SpawnWorker();
                Monitor.PulseAll(reqQueue);
            }
            HouseKeeping();
            return true;
        }

        private void SpawnWorker()
        {
            BalancedThreadPoolWorkerState worker = new BalancedThreadPoolWorkerState();
            worker.Thread = new Thread(WorkerProc) { Name = Name + " #" + (++_workerSequence), IsBackground = true };
            _workerCount++;
            worker.Thread.Start(worker);
        }

        private void WorkerProc(object parameter)
        {
            BalancedThreadPoolWorkerState worker = (BalancedThreadPoolWorkerState)parameter;
            ThreadPriority priority = Thread.CurrentThread.Priority;
            lock (ActiveWorkers)
                ActiveWorkers.Add(worker);
            try
            {
                WorkerThreadStart(worker);
                BalancedThreadPoolWorkerRequest req;
                while ((req = NextRequest(worker)) != null)
                {
                    worker.RequestStartUtc = DateTime.UtcNow;
                    worker.Request = req;
                    try
                    {
                        ExecuteWorkerRequest(worker, req);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(Name + ": request failed: " + ex);
                        if (!req.IsCompleted)
                            req.Cancel(ex);
                    }
                    finally
                    {
                        FreeWorkerRequest(worker);
                        if (_revertPriorities && Thread.CurrentThread.Priority != priority)
                            Thread.CurrentThread.Priority = priority;
                    }
                    CollectStatistics(worker);
                    HouseKeeping();
                }
            }
            finally
            {
                lock (ActiveWorkers)
                    ActiveWorkers.Remove(worker);
                lock (reqQueue)
                {
                    if (!worker.Retired)
                        _workerCount--;
                }
                WorkerThreadFinish(worker);
            }
        }

        // Null when this worker stayed idle for the idle timeout while more than minThreadCount run.
        private BalancedThreadPoolWorkerRequest NextRequest(BalancedThreadPoolWorkerState worker)
        {
            lock (reqQueue)
            {
                while (reqQueue.Count == 0)
                {
                    _idleWorkers++;
                    bool signalled = Monitor.Wait(reqQueue, idleTimeoutMilliseconds);
                    _idleWorkers--;
                    if (!signalled && reqQueue.Count == 0 && _workerCount > minThreadCount)
                    {
                        worker.Retired = true;
                        _workerCount--;
                        return null;
                    }
                }
                BalancedThreadPoolWorkerRequest req = reqQueue.Dequeue();
                Monitor.PulseAll(reqQueue);
                return req;
            }
        }

        private void HouseKeeping()
        {
            if (!HouseKeepingCheck.IsReady())
                return;
            UpdateSettings();
            ReportPerformance(false);
            if (killTimeoutMilliseconds <= 0)
                return;
            List<BalancedThreadPoolWorkerState> hung;
            lock (ActiveWorkers)
                hung = ActiveWorkers.BusyLongerThan(TimeSpan.FromMilliseconds(killTimeoutMilliseconds));
            foreach (BalancedThreadPoolWorkerState worker in hung)
            {
                if (worker.Thread == Thread.CurrentThread)
                    continue;
                Trace.WriteLine(Name + ": aborting " + worker.Thread.Name + ", busy since " + worker.RequestStartUtc.ToString("o"));
                worker.Thread.Abort();
            }
        }

        protected virtual void UpdateSettings()
        {
        }

        public virtual void ReportPerformance(bool force)
        {
            if (traceMask != 0 && (force || TraceCheck.IsReady()))
                Trace.WriteLine(string.Format("{0}: queue={1}, workers={2}, idle={3}, processed={4}", Name, reqQueue.Count, _workerCount, _idleWorkers, SpeedCalc.Total));
        }

        protected virtual void FreeWorkerRequest(BalancedThreadPoolWorkerState worker)
        {
            worker.Request = null;
            SpeedCalc.Increment();
        }

        protected virtual void WorkerThreadStart(BalancedThreadPoolWorkerState worker)
        {
        }

        protected virtual void WorkerThreadFinish(BalancedThreadPoolWorkerState worker)
        {
        }

        protected virtual void CollectStatistics(BalancedThreadPoolWorkerState worker)
        {
            worker.ProcessedCount++;
        }

        protected virtual void ExecuteWorkerRequest(BalancedThreadPoolWorkerState worker, BalancedThreadPoolWorkerRequest req)
        {
            req.Execute();
            if (req.Exception != null)
                Trace.WriteLine(Name + ": work item failed: " + req.Exception);
        }
    }
}
