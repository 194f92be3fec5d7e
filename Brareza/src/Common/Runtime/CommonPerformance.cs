namespace Brareza.Common.Runtime
{
    public static class CommonPerformance
    {
        public static bool ReportPerformanceCounters = true;
    }
}
