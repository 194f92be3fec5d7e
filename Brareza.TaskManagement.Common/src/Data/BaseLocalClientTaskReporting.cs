/*
 * Updates the data-loader reporting performance counters for subclasses: task counts, queue
 * lengths, average insert times and insert failures, each split into started, intermediate and
 * completed with a total. Every protected method returns at once when
 * PerfCounterHelper.CTDataLoadReportingEnabled is false. The three average-time methods also skip
 * calls that report zero events. These methods are virtual, so a subclass can replace any counter
 * update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Brareza.DotNetLib;
using Brareza.DotNetLib.Threading;

using Brareza.TaskManagement.Common.ClientTask;
using Brareza.TaskManagement.Common.ClientTask.Events;
using Brareza.TaskManagement.Common.Performance;

namespace Brareza.TaskManagement.Common.Data {
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Logging and tons of stuff")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Logging and tons of stuff")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode", Justification = "Logging and tons of stuff")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Here we intend to catch all")]
    public abstract class BaseLocalClientTaskReporting : BaseClientTaskReporting {

        #region Task Counting, Queue Length, Avg Times
        /// <summary>
        /// Adds to cumulative counters. The total gets the sum of all three, so 3 started, 2
        /// intermediate and 5 completed raise it by 10.
        /// </summary>
        protected virtual void UpdateStatusPerfCounters(int nStarted, int nIntermediate, int nCompleted) {
            if(!PerfCounterHelper.CTDataLoadReportingEnabled) {
                return;
            }
            PerfCounterHelper.IncrementBy(nStarted, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderStartedTasks);
            PerfCounterHelper.IncrementBy(nIntermediate, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderIntermediateTasks);
            PerfCounterHelper.IncrementBy(nCompleted, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderCompletedTasks);
            PerfCounterHelper.IncrementBy(nStarted + nIntermediate + nCompleted, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderTotalTasks);
        }

        /// <summary>
        /// Sets raw values, replacing the previous ones rather than adding. For example, 4, 0 and 1
        /// set the total queue length to 5.
        /// </summary>
        protected virtual void UpdateQueueLengthPerfCounters(int nStarted, int nIntermediate, int nCompleted) {
            if(!PerfCounterHelper.CTDataLoadReportingEnabled) {
                return;
            }
            PerfCounterHelper.SetRawValue(nStarted, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderStartedQueueLength);
            PerfCounterHelper.SetRawValue(nIntermediate, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderIntermediateQueueLength);
            PerfCounterHelper.SetRawValue(nCompleted, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderCompletedQueueLength);
            PerfCounterHelper.SetRawValue(nStarted + nIntermediate + nCompleted, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderTotalQueueLength);
        }

        /// <summary>
        /// Each call adds nTicks to the average counter and 1 to its base, whatever nEvents is, so
        /// the average is per insert call, not per event. For example, 10 events in 5000 ticks add
        /// 5000 and 1.
        /// </summary>
        protected virtual void UpdateAvgInsertTimeCompleted(int nEvents, long nTicks) {
            if(nEvents == 0 || !PerfCounterHelper.CTDataLoadReportingEnabled) {
                return;
            }
            PerfCounterHelper.IncrementBy(nTicks, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderCompletedStatusAvgInsert);
            PerfCounterHelper.Increment(PerfCounterDescrsCtDataLoadReporting.CtDataLoaderCompletedStatusAvgInsertBase);
            UpdateAvgInsertPerfCounters(nTicks);
        }

        protected virtual void UpdateAvgInsertTimeStarted(int nEvents, long nTicks) {
            if(nEvents == 0 || !PerfCounterHelper.CTDataLoadReportingEnabled) {
                return;
            }
            PerfCounterHelper.IncrementBy(nTicks, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderStartedStatusAvgInsert);
            PerfCounterHelper.Increment(PerfCounterDescrsCtDataLoadReporting.CtDataLoaderStartedStatusAvgInsertBase);
            UpdateAvgInsertPerfCounters(nTicks);
        }

        protected virtual void UpdateAvgInsertTimeIntermediate(int nEvents, long nTicks) {
            if(nEvents == 0 || !PerfCounterHelper.CTDataLoadReportingEnabled) {
                return;
            }
            PerfCounterHelper.IncrementBy(nTicks, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderIntermediateStatusAvgInsert);
            PerfCounterHelper.Increment(PerfCounterDescrsCtDataLoadReporting.CtDataLoaderIntermediateStatusAvgInsertBase);
            UpdateAvgInsertPerfCounters(nTicks);
        }

        /// <summary>
        /// Called by each of the three kind-specific methods after their own check, so the total
        /// average spans every kind.
        /// </summary>
        private void UpdateAvgInsertPerfCounters(long nTicks) {
            PerfCounterHelper.IncrementBy(nTicks, PerfCounterDescrsCtDataLoadReporting.CtDataLoaderTotalStatusAvgInsert);
            PerfCounterHelper.Increment(PerfCounterDescrsCtDataLoadReporting.CtDataLoaderTotalStatusAvgInsertBase);
        }

        protected virtual void AddStatusInsertFailure(BrarezaServerStatusEvent evt) {
            if(!PerfCounterHelper.CTDataLoadReportingEnabled) {
                return;
            }
            // An event matching one of the three types raises that kind's failure counter. An
            // event of any other type raises only the total.
            if(evt is BrarezaServerClientTaskStartedEvent) {
                PerfCounterHelper.Increment(PerfCounterDescrsCtDataLoadReporting.CtDataLoaderStartedFailures);
            } else if(evt is BrarezaServerClientTaskCompletedEvent) {
                PerfCounterHelper.Increment(PerfCounterDescrsCtDataLoadReporting.CtDataLoaderCompletedFailures);
            } else if(evt is ClientTaskIntermediateEvent) {
                PerfCounterHelper.Increment(PerfCounterDescrsCtDataLoadReporting.CtDataLoaderIntermediateFailures);
            }
            PerfCounterHelper.Increment(PerfCounterDescrsCtDataLoadReporting.CtDataLoaderTotalFailures);
        }
        #endregion Task Counting, Queue Length, Avg Times

        [Obsolete("Not in use since 7.5 SP1.")]
        protected PerformanceCounter m_pc = new PerformanceCounter();
    }
}
