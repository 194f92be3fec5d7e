/*
 * Lists five descriptors for a single-instance performance counter category that tracks web
 * handler calls: a count and a per-second rate for each of two operations, and one per-second rate
 * for posts.
 */
using System.Diagnostics;

namespace Brareza.TaskManagement.Common.Performance
{
    #region PerformanceCounterCategory - Task Server [NS]- Web Calls
    internal static class PerfCounterDescrsNsWebCalls
    {
        #region Names
        /// <summary>
        /// The category text identifies the category on the machine, so it must match wherever
        /// counters are created and opened.
        /// </summary>
        internal const string NameCategory = "Task Server [NS]- Web Calls";

        private const string NameCounterGetClientTaskServersCount = "GetClientTaskServers count";
        private const string NameCounterGetClientTaskServersPerSecond = "GetClientTaskServers per second";
        private const string NameCounterPersistentSettingsCount = "PersistentSettings count";
        private const string NameCounterPersistentSettingsPerSecond = "PersistentSettings per second";
        /// <summary>
        /// Same name as a counter in a different category, and the category name keeps the two
        /// apart.
        /// </summary>
        private const string NameCounterPostsPerSecond = "Http Handler Posts per Second";

        #endregion
        #region Desriptors

        /// <summary>
        /// Has a null instance name through the five-argument constructor, and NumberOfItems64
        /// shows the raw value as written.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerGetClientTaskServersCount = new PerfCounterDescriptor(NameCategory, NameCounterGetClientTaskServersCount, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.NumberOfItems64, false);
        /// <summary>
        /// RateOfCountsPerSecond64 turns an increase of 30 over 3 seconds into a reading of 10 per
        /// second.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerGetClientTaskServersPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterGetClientTaskServersPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        internal static readonly PerfCounterDescriptor HttpHandlerPersistentSettingsCount = new PerfCounterDescriptor(NameCategory, NameCounterPersistentSettingsCount, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.NumberOfItems64, false);
        internal static readonly PerfCounterDescriptor HttpHandlerPersistentSettingsPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterPersistentSettingsPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        /// <summary>
        /// A post rate with no count partner, and not read-only, like every descriptor here.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerPostsPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterPostsPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);

        #endregion
    }
    #endregion
}
