/*
 * Bundles the settings needed to identify and create one Windows performance counter: category,
 * counter, an optional instance, their types and a read-only flag, all set once in the
 * constructor.
 */
using System.Diagnostics;

namespace Brareza.TaskManagement.Common.Performance
{
    // Holds private description of performance counter: its category, name, instance, etc
    internal class PerfCounterDescriptor
    {
        //flag to indicate whether to modify actual counter or not
        internal bool ReadOnly { get; private set; }

        /// <summary>
        /// Null when the descriptor was built with the overload that takes no instance name, as
        /// single-instance counters are.
        /// </summary>
        internal string InstanceName { get; private set; }
        internal string CounterName { get; private set; }
        internal string CategoryName { get; private set; }

        /// <summary>
        /// Decides how readings are computed, for example as a raw value, a per-second rate or an
        /// average.
        /// </summary>
        internal PerformanceCounterType CounterType { get; private set; }
        internal PerformanceCounterCategoryType CategoryType { get; private set; }

        internal PerfCounterDescriptor(string categoryName, string counterName, PerformanceCounterCategoryType categoryType, PerformanceCounterType counterType, bool readOnly)
            : this(categoryName, counterName, default(string), categoryType, counterType, readOnly)
        {
        }

        internal PerfCounterDescriptor(string categoryName, string counterName, string instanceName, PerformanceCounterCategoryType categoryType, PerformanceCounterType counterType, bool readOnly)
        {
            CounterName = counterName;
            CategoryName = categoryName;
            InstanceName = instanceName;
            CounterType = counterType;
            CategoryType = categoryType;
            ReadOnly = readOnly;
        }
    }
}
