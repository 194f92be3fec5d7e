namespace Brareza.Profiling.GCProfiling
{
    /// <summary>
    /// Type code written before each <see cref="GCProfilerData"/> record.
    /// </summary>
    public enum GCProfilerDataType
    {
        SendEvent = 1,
        ReceiveEvent = 2
    }
}
