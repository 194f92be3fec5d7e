namespace Brareza.Profiling.GCProfiling
{
    /// <summary>
    /// Process-wide state of the GC profiler.
    /// </summary>
    public sealed class GCProfiler
    {
        private static volatile bool discardData;

        private GCProfiler()
        {
        }

        /// <summary>
        /// If true no GC profiler data is sent to the collection point.
        /// </summary>
        public static bool DiscardData
        {
            get { return discardData; }
            set { discardData = value; }
        }
    }
}
