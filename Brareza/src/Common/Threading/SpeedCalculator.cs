using System.Threading;

namespace Brareza.Common.Threading
{
    // Counts finished requests; ExtractAccumulated hands over the count since the last extraction.
    public class SpeedCalculator
    {
        private long _accumulated;
        private long _total;

        public long Total
        {
            get { return Interlocked.Read(ref _total); }
        }

        public void Increment()
        {
            Interlocked.Increment(ref _accumulated);
            Interlocked.Increment(ref _total);
        }

        public long ExtractAccumulated()
        {
            return Interlocked.Exchange(ref _accumulated, 0L);
        }
    }
}
