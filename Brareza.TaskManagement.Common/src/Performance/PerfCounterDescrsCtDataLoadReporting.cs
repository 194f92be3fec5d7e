/*
 * Lists the descriptors of one multi-instance performance counter category that reports event
 * loading. Four counter names are each paired with the same four instances (started, intermediate
 * and completed events, plus _Total), so every measurement has one descriptor per instance. Each
 * average timer also gets a matching base descriptor. All descriptors are static readonly objects
 * built when the class is first used, and none is read-only.
 */
using System.Diagnostics;

namespace Brareza.TaskManagement.Common.Performance
{
    #region PerformanceCounterCategory - Task Server [CTDataLoad] - Reporting
    internal static class PerfCounterDescrsCtDataLoadReporting
    {
        #region Names
        /// <summary>
        /// Category names must match exactly between creation and use, and changing this text
        /// points the code at a different category.
        /// </summary>
        internal const string NameCategory = "Task Server [CTDataLoad] - Reporting";

        private const string NameInstanceStarted = "Task Started events";
        private const string NameInstanceIntermediate = "Intermediate events";
        private const string NameInstanceCompleted = "Task Completed events";
        /// <summary>
        /// Windows does not sum instances on its own, so _Total is just another instance that must
        /// be written to like the others.
        /// </summary>
        private const string NameInstanceTotal = "_Total";

        private const string NameCounterAvgTimePerEventInsert = "Average time per event insert";
        /// <summary>
        /// Paired with the timer name above. The two names must differ because counter names are
        /// unique inside a category.
        /// </summary>
        private const string NameCounterAvgTimePerEventInsertBase = "Average time per event insert base";
        private const string NameCounterDatabaseErrorsPerSecond = "Database errors per second";
        private const string NameCounterEventQueueLength = "Event queue length";
        /// <summary>
        /// Shared by the four per-second rate descriptors below, which tell instances apart only by
        /// instance name.
        /// </summary>
        private const string NameCounterStatusEventsPerSecond = "Status Events per second";

        #endregion
        #region Desriptors

        #region Status Events per second

        /// <summary>
        /// RateOfCountsPerSecond64 shows the increase of the raw count divided by elapsed seconds.
        /// For example, a rise of 200 over 10 seconds reads as 20 per second.
        /// </summary>
        internal static readonly PerfCounterDescriptor CtDataLoaderCompletedTasks = new PerfCounterDescriptor(NameCategory, NameCounterStatusEventsPerSecond, NameInstanceCompleted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderStartedTasks = new PerfCounterDescriptor(NameCategory, NameCounterStatusEventsPerSecond, NameInstanceStarted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderIntermediateTasks = new PerfCounterDescriptor(NameCategory, NameCounterStatusEventsPerSecond, NameInstanceIntermediate,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        /// <summary>
        /// Its value comes only from what is written to the _Total instance.
        /// </summary>
        internal static readonly PerfCounterDescriptor CtDataLoaderTotalTasks = new PerfCounterDescriptor(NameCategory, NameCounterStatusEventsPerSecond, NameInstanceTotal,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);

        #endregion
        #region Database errors per second

        /// <summary>
        /// Uses the same counter type as the status rate but counts errors, so the rate is again
        /// the count increase per second of sample time.
        /// </summary>
        internal static readonly PerfCounterDescriptor CtDataLoaderCompletedFailures = new PerfCounterDescriptor(NameCategory, NameCounterDatabaseErrorsPerSecond, NameInstanceCompleted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderStartedFailures = new PerfCounterDescriptor(NameCategory, NameCounterDatabaseErrorsPerSecond, NameInstanceStarted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderIntermediateFailures = new PerfCounterDescriptor(NameCategory, NameCounterDatabaseErrorsPerSecond, NameInstanceIntermediate,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderTotalFailures = new PerfCounterDescriptor(NameCategory, NameCounterDatabaseErrorsPerSecond, NameInstanceTotal,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);

        #endregion 
        #region Event queue length
        
        /// <summary>
        /// NumberOfItems64 shows the raw value last written, so it reads as a current level rather
        /// than a rate.
        /// </summary>
        internal static readonly PerfCounterDescriptor CtDataLoaderCompletedQueueLength = new PerfCounterDescriptor(NameCategory, NameCounterEventQueueLength, NameInstanceCompleted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.NumberOfItems64, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderStartedQueueLength = new PerfCounterDescriptor(NameCategory, NameCounterEventQueueLength, NameInstanceStarted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.NumberOfItems64, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderIntermediateQueueLength = new PerfCounterDescriptor(NameCategory, NameCounterEventQueueLength, NameInstanceIntermediate,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.NumberOfItems64, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderTotalQueueLength = new PerfCounterDescriptor(NameCategory, NameCounterEventQueueLength, NameInstanceTotal,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.NumberOfItems64, false);

        #endregion
        #region Average time per event insert

        /// <summary>
        /// AverageTimer32 divides the change in elapsed ticks by the change in its base counter. If
        /// the timer rises by three seconds' worth of ticks while the base rises by 6, the reading
        /// is 0.5 seconds per insert.
        /// </summary>
        internal static readonly PerfCounterDescriptor CtDataLoaderCompletedStatusAvgInsert = new PerfCounterDescriptor(NameCategory, NameCounterAvgTimePerEventInsert, NameInstanceCompleted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.AverageTimer32, false);
        /// <summary>
        /// This is the base that the timer above divides by. Each timer and its base share category
        /// and instance, and both must be updated for every insert.
        /// </summary>
        internal static readonly PerfCounterDescriptor CtDataLoaderCompletedStatusAvgInsertBase = new PerfCounterDescriptor(NameCategory, NameCounterAvgTimePerEventInsertBase, NameInstanceCompleted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.AverageBase, false);

        /// <summary>
        /// The started instance has its own timer and base pair, so its average is computed
        /// independently of the completed one.
        /// </summary>
        internal static readonly PerfCounterDescriptor CtDataLoaderStartedStatusAvgInsert = new PerfCounterDescriptor(NameCategory, NameCounterAvgTimePerEventInsert, NameInstanceStarted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.AverageTimer32, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderStartedStatusAvgInsertBase = new PerfCounterDescriptor(NameCategory, NameCounterAvgTimePerEventInsertBase, NameInstanceStarted,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.AverageBase, false);

        internal static readonly PerfCounterDescriptor CtDataLoaderIntermediateStatusAvgInsert = new PerfCounterDescriptor(NameCategory, NameCounterAvgTimePerEventInsert, NameInstanceIntermediate,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.AverageTimer32, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderIntermediateStatusAvgInsertBase = new PerfCounterDescriptor(NameCategory, NameCounterAvgTimePerEventInsertBase, NameInstanceIntermediate,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.AverageBase, false);

        /// <summary>
        /// The _Total pair follows the same timer and base pattern as the other instances.
        /// </summary>
        internal static readonly PerfCounterDescriptor CtDataLoaderTotalStatusAvgInsert = new PerfCounterDescriptor(NameCategory, NameCounterAvgTimePerEventInsert, NameInstanceTotal,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.AverageTimer32, false);
        internal static readonly PerfCounterDescriptor CtDataLoaderTotalStatusAvgInsertBase = new PerfCounterDescriptor(NameCategory, NameCounterAvgTimePerEventInsertBase, NameInstanceTotal,
            PerformanceCounterCategoryType.MultiInstance, PerformanceCounterType.AverageBase, false);

        #endregion
        #endregion
    }
    #endregion
}
