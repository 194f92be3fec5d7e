namespace Brareza.Profiling.SQLProfiling
{
    /// <summary>
    /// Type code of a <see cref="SqlProfilerData"/> record.
    /// </summary>
    public enum SqlProfilerDataType
    {
        StartOperationEvent = 1,
        EndOperationEvent = 2
    }
}
