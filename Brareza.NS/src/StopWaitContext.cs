/*
 * Stores an expected stop time as a tick count so that Interlocked gives atomic 64-bit reads and
 * writes across threads; it starts at DateTime.MinValue, and the DateTimeKind is not kept.
 */
using System;

namespace Brareza.NS
{
    public class StopWaitContext
    {
        private long _expectedTimeToStop;

        public DateTime ExpectedTimeToStop
        {
            get
            {
                return new DateTime(System.Threading.Interlocked.Read(ref _expectedTimeToStop));
            }
            set
            {
                System.Threading.Interlocked.Exchange(ref _expectedTimeToStop, value.Ticks);
            }
        }

        public StopWaitContext()
        {
            _expectedTimeToStop = DateTime.MinValue.Ticks;
        }
    }
}
