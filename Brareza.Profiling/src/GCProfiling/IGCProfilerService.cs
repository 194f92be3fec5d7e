namespace Brareza.Profiling.GCProfiling
{
    /// <summary>
    /// The GC profiler service a <see cref="GCProfilerServicePipeline"/> joins this process to.
    /// </summary>
    public interface IGCProfilerService : IProfilerService
    {
    }
}
