using System;

namespace Brareza.DotNetLib.Threading
{
    /// <summary>
    /// Provides an interface for getting the performance information of the process.
    /// </summary>
    internal interface IPerformanceSensor
    {
        /// <summary>
        /// Uptime of the process.
        /// </summary>
        TimeSpan Uptime { get; }

        /// <summary>
        /// Current CPU usage.
        /// </summary>
        int CpuUsage { get; }

        /// <summary>
        /// Resident memory usage.
        /// </summary>
        int MemoryUsage { get; }

        /// <summary>
        /// Resident memory used in bytes on the moment the field is queried.
        /// </summary>
        long MemoryUsed { get; }

        /// <summary>
        /// Quick-access version counter for updating performance levels contribution of
        /// different call paths in bulk.
        /// </summary>
        long Version { get; }
    }
}
