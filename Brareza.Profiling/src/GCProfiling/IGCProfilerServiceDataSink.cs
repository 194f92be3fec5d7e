namespace Brareza.Profiling.GCProfiling
{
    /// <summary>
    /// Where GC profiler data is sent.
    /// </summary>
    public interface IGCProfilerServiceDataSink
    {
        void Notify(GCProfilerData[] data);

        void Notify(GCProfilerData data);

        ProfilerConfiguration GetConfiguration();
    }
}
