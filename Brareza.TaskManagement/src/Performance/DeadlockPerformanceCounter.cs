/*
 * Counts database deadlocks reported by other code and publishes them as two Windows performance
 * counters: a running total and a per-second rate. OnDeadlock only increments a shared in-memory
 * count. A background thread started by Start makes sure the counter category exists, opens both
 * counters and, while no stop event is set, moves the accumulated count into them. Stop signals
 * the stop event that both loops watch. The category is rebuilt from scratch whenever its help
 * text, type or counter definitions differ from those declared here.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Brareza.DotNetLib.Threading;
using Brareza.NS.Logging;
using Brareza.Profiling.Threading;
using EventLog = Brareza.NS.Logging.EventLog;
using PerformanceCounter = System.Diagnostics.PerformanceCounter;

namespace Brareza.TaskManagement.Performance
{
    /// <summary>
    /// Publishes performance counters for the NS.
    /// </summary>
    public static class DeadlockPerformanceCounter
    {
        /// <summary>
        /// Guards Start so that two concurrent callers cannot create two counter threads.
        /// </summary>
        static readonly object SyncRoot = new object();


        static Thread _thread;
        /// <summary>
        /// This is a manual reset event: once Stop sets it, it stays signalled for every wait until
        /// Start resets it.
        /// </summary>
        static readonly ManualResetEvent EventStop = new ManualResetEvent(false);


        static string CategoryName
        {
            get { return "Task Server - Database"; }
        }


        static string CategoryHelp
        {
            get { return "Counters related to Task Server database processing."; }
        }


        static string DeadlockCountName
        {
            get { return "Deadlock count"; }
        }


        static string DeadlocksPerSecondName
        {
            get { return "Deadlocks per second"; }
        }


        /// <summary>
        /// Holds the deadlocks reported since the counter thread last published; it is changed only
        /// through Interlocked.
        /// </summary>
        static long _count;


        /// <summary>
        /// Starts the counter thread.
        /// </summary>
        public static void Start()
        {
            // The unlocked check returns quickly once a thread exists, and the check repeated
            // under the lock covers two callers that both passed the first one.
            if (null != _thread)
                return;
            lock (SyncRoot)
            {
                if (null != _thread)
                    return;
                // Clears a stop signal left by an earlier Stop; otherwise the new thread's loops
                // would end at once.
                EventStop.Reset();
                Thread temp = new Thread(CounterThreadProc) {Name = "DeadlockPerfCounter", IsBackground = true};

                // The barrier publishes the fully set up Thread object before the field is
                // assigned, for callers that read the field outside the lock.
                Thread.MemoryBarrier();
                _thread = temp;

                _thread.Start();
            }
        }


        /// <summary>
        /// Stops the counter thread.
        /// </summary>
        public static void Stop()
        {
            SafeOps.Set(EventStop);
            SafeOps.Shutdown(ref _thread, 3000);
        }


        /// <summary>
        /// A deadlock occurred.
        /// </summary>
        public static void OnDeadlock()
        {
            // Interlocked makes each concurrent call count once. If the counter thread is not
            // running, the count simply keeps growing until it runs.
            Interlocked.Increment(ref _count);
        }


        /// <summary>
        /// The performance counter thread procedure.
        /// Handles exception and logging.
        /// </summary>
        static void CounterThreadProc()
        {
            try
            {
                if (EventLog.IsProfile)
                    EventLog.ReportProfile("Deadlock pefcounter thread started.", CategoryName);

                RunCounterProcessLoop();
            }
            catch (ThreadAbortException)
            {
                // ResetAbort cancels the automatic re-raise of the abort, so the thread ends
                // through the finally block instead.
                Thread.ResetAbort();
            }
            catch (Exception ex)
            {
                EventLog.ReportException("Deadlock pefcounter thread failed.", ex);
            }
            finally
            {
                if (EventLog.IsProfile)
                    EventLog.ReportProfile("Deadlock pefcounter thread stopped" + SellarixPerformance.ShutdownSuffix,
                        CategoryName);
            }
        }


        /// <summary>
        /// Runs the counter life.
        /// </summary>
        static void RunCounterProcessLoop()
        {
            WaitHandle[] stoppers = new WaitHandle[]
            {
                ProfilingPerformance.ShutdownEvent, EventStop
            };
            bool errorsOnPrevAttempt = false;
            // WaitAny returns 0 or 1 when shutdown or stop is signalled, which ends the loop, and
            // returns WaitHandle.WaitTimeout (258) on timeout, which passes 1 < n and starts a new
            // attempt. The timeout is 25 s normally and 30 * 4 = 120 s after a failed attempt.
            while (1 < WaitHandle.WaitAny(stoppers, (errorsOnPrevAttempt ? 30 * 4 : 25) * 1000, true))
            {
                try
                {
                    ValidateCreateCategory();

                    using (PerformanceCounter deadlocksTotal =
                        new PerformanceCounter(CategoryName, DeadlockCountName, false))
                    {
                        using (PerformanceCounter deadlocksPerSecond =
                            new PerformanceCounter(CategoryName, DeadlocksPerSecondName, false))
                        {
                            ProcessCounters(stoppers, deadlocksTotal, deadlocksPerSecond);
                        }
                    }

                    errorsOnPrevAttempt = false;
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (EventLog.IsProfile)
                        EventLog.ReportException(EventLog.SEVERITY_PROFILE, "Failed to update perfcounters.", ex);

                    // A failure anywhere in setup or publishing is logged only at profile level
                    // and lengthens the next wait to 120 s.
                    errorsOnPrevAttempt = true;
                    continue;
                }
            }
        }


        /// <summary>
        /// Processes the counters.
        /// </summary>
        static void ProcessCounters(WaitHandle[] stoppers, PerformanceCounter deadlocksTotal,
            PerformanceCounter deadlocksPerSecond)
        {
            while (!SellarixPerformance.WaitOne(stoppers, 1000))
            {
                try
                {
                    // Exchange reads and zeroes the count in one step, so a deadlock reported
                    // between the read and the reset is not lost. For example, with 3 pending,
                    // both counters grow by 3 and _count becomes 0.
                    long deadlocked = Interlocked.Exchange(ref _count, 0);
                    if (0 != deadlocked)
                    {
                        // The same delta feeds both counters: the total keeps it, while the
                        // RateOfCountsPerSecond64 counter lets readers derive a rate from
                        // successive samples.
                        deadlocksPerSecond.IncrementBy(deadlocked);
                        deadlocksTotal.IncrementBy(deadlocked);
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (EventLog.IsProfile)
                        EventLog.ReportException(EventLog.SEVERITY_PROFILE, "Failed to update perfcounters.", ex);

                    // After an error the loop waits up to 300000 ms, five minutes, before
                    // retrying, and watches only EventStop during that wait; a set stop event ends
                    // the loop.
                    if (true == EventStop.WaitOne(300000, true))
                        break;
                }
            }
        }


        /// <summary>
        /// Validates the create category.
        /// </summary>
        internal static void ValidateCreateCategory()
        {
            // These definitions are both the expected shape that Validate checks and what the
            // category is recreated with.
            CounterCreationDataCollection counters = new CounterCreationDataCollection(new[]
            {
                new CounterCreationData(DeadlockCountName,
                    "The total number of deadlocks that have occurred.",
                    PerformanceCounterType.NumberOfItems64),
                new CounterCreationData(DeadlocksPerSecondName,
                    "The rate at which deadlocks are occurring in the system.",
                    PerformanceCounterType.RateOfCountsPerSecond64)
            });
            // An existing category that fails validation is deleted before Create, because a
            // category cannot be created while one of the same name exists.
            if (!Validate(CategoryName, CategoryHelp, PerformanceCounterCategoryType.SingleInstance, counters))
            {
                // Force delete an existing one.
                if (PerformanceCounterCategory.Exists(CategoryName))
                {
                    PerformanceCounterCategory.Delete(CategoryName);
                }
                // Create the category.
                PerformanceCounterCategory.Create(CategoryName, CategoryHelp, PerformanceCounterCategoryType.SingleInstance,
                    counters);
                PerformanceCounter.CloseSharedResources();
            }
        }


        /// <summary>
        /// Checks to see if specified performance counters exist.
        /// </summary>
        /// <param name="categoryName">Counter name.</param>
        /// <param name="categoryHelp">Description of the counter.</param>
        /// <param name="pccType">Type of the counter.</param>
        /// <param name="ccdc">Collection of the concrete counters.</param>
        /// <returns>True if exists of False otherwise.</returns>
        internal static bool Validate(string categoryName, string categoryHelp, PerformanceCounterCategoryType pccType,
            CounterCreationDataCollection ccdc)
        {
            bool valid = true;
            try
            {
                // Every mismatch is raised as an exception, so the single catch below turns any
                // difference, including a missing category, into a false result.
                if (!PerformanceCounterCategory.Exists(categoryName))
                    throw new Exception("Category doesn't exist: " + categoryName);

                PerformanceCounterCategory category = new PerformanceCounterCategory(categoryName);
                if (0 != string.Compare(category.CategoryHelp, categoryHelp, StringComparison.OrdinalIgnoreCase))
                    throw new Exception("Category name is different: " + category.CategoryHelp + " / " + categoryHelp);
                if (category.CategoryType != pccType)
                    throw new Exception("Category type is different: " + category.CategoryType + " / " + pccType);

                foreach (CounterCreationData ccd in ccdc)
                {
                    // A counter missing from the category makes this constructor throw, which also
                    // yields false.
                    PerformanceCounter pc = new PerformanceCounter(categoryName, ccd.CounterName);
                    if (0 != string.Compare(pc.CounterHelp, ccd.CounterHelp, StringComparison.OrdinalIgnoreCase))
                        throw new Exception("Help for counter is different: " + pc.CounterName);
                    if (pc.CounterType != ccd.CounterType)
                        throw new Exception("Type for counter is different: " + pc.CounterName);
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception)
            {
                EventLog.ReportWarning("Database counters failed to validate, recreating.");
                valid = false;
            }

            return valid;
        }
    }
}
