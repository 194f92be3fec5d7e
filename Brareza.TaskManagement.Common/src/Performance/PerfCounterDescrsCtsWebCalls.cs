/*
 * Lists the descriptors for a single-instance performance counter category that tracks web handler
 * calls. Five handler operations each get a NumberOfItems64 count and a RateOfCountsPerSecond64
 * rate, and two more rates cover handler gets and posts. All twelve use the constructor without an
 * instance name, and none is read-only.
 */
using System.Diagnostics;

namespace Brareza.TaskManagement.Common.Performance
{
    #region PerformanceCounterCategory - Task Server [SellarixHost] - Client Task Server Web Calls
    internal static class PerfCounterDescrsCtsWebCalls
    {
        #region Names
        /// <summary>
        /// The category name must stay identical wherever the category is created and written.
        /// </summary>
        internal const string NameCategory = "Task Server [SellarixHost] - Client Task Server Web Calls";

        /// <summary>
        /// The text is the counter's visible name inside the category, so renaming it makes a
        /// different counter.
        /// </summary>
        private const string NameCounterGetComputerCount = "GetComputerCount count";
        private const string NameCounterGetComputerPerSecond = "GetComputerCount per second";
        private const string NameCounterGetTaskItemsCount = "GetTaskItems count";
        private const string NameCounterGetTaskItemsPerSecond = "GetTaskItems per second";
        /// <summary>
        /// Has no matching count counter, unlike most names here.
        /// </summary>
        private const string NameCounterGetTasksPerSecond = "Http Handler Get Tasks per Second";
        private const string NameCounterPostNotificationCount = "PostNotification count";
        private const string NameCounterPostNotificationPerSecond = "PostNotification per second";
        private const string NameCounterPostStatusCount = "PostStatus count";
        private const string NameCounterPostStatusPerSecond = "PostStatus per second";
        private const string NameCounterRegisterCount = "Register count";
        private const string NameCounterRegisterPerSecond = "Register per second";
        /// <summary>
        /// Same text as a counter in another category. It stays a separate counter because counters
        /// are keyed by category as well as by name.
        /// </summary>
        private const string NameCounterPostsPerSecond = "Http Handler Posts per Second";

        #endregion
        #region Desriptors

        /// <summary>
        /// The five-argument constructor leaves InstanceName null, as a single-instance category
        /// requires.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerGetComputerCount = new PerfCounterDescriptor(NameCategory, NameCounterGetComputerCount, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.NumberOfItems64, false);
        /// <summary>
        /// Rate of the same calls. For example, 50 increments of the raw value over 5 seconds
        /// display as 10 per second.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerGetComputerPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterGetComputerPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        /// <summary>
        /// NumberOfItems64 reads back as the raw value last written, so it shows a running total
        /// only if the writer keeps increasing it.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerGetTaskItemsCount = new PerfCounterDescriptor(NameCategory, NameCounterGetTaskItemsCount, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.NumberOfItems64, false);
        internal static readonly PerfCounterDescriptor HttpHandlerGetTaskItemsPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterGetTaskItemsPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        /// <summary>
        /// A standalone rate with no paired count.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerGetTasksPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterGetTasksPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        /// <summary>
        /// The notification and status pairs are separate counters, so each operation's count and
        /// rate are updated apart from the others.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerPostNotificationCount = new PerfCounterDescriptor(NameCategory, NameCounterPostNotificationCount, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.NumberOfItems64, false);
        internal static readonly PerfCounterDescriptor HttpHandlerPostNotificationPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterPostNotificationPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        internal static readonly PerfCounterDescriptor HttpHandlerPostStatusCount = new PerfCounterDescriptor(NameCategory, NameCounterPostStatusCount,
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.NumberOfItems64, false);
        internal static readonly PerfCounterDescriptor HttpHandlerPostStatusPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterPostStatusPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        /// <summary>
        /// The register pair follows the same count-and-rate pattern as the descriptors above.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerRegisterCount = new PerfCounterDescriptor(NameCategory, NameCounterRegisterCount, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.NumberOfItems64, false);
        internal static readonly PerfCounterDescriptor HttpHandlerRegisterPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterRegisterPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);
        /// <summary>
        /// Shares its counter name with a descriptor in another category but is a separate counter
        /// here.
        /// </summary>
        internal static readonly PerfCounterDescriptor HttpHandlerPostsPerSecond = new PerfCounterDescriptor(NameCategory, NameCounterPostsPerSecond, 
                                                                                        PerformanceCounterCategoryType.SingleInstance, PerformanceCounterType.RateOfCountsPerSecond64, false);

        #endregion
    }
    #endregion
}
