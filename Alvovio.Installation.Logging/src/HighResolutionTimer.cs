/*
 * Measures elapsed time by reading the performance counter at Start and at Stop and adding each
 * interval to a running tick total, which is turned into seconds or milliseconds using
 * Stopwatch.Frequency.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Alvovio.Installation.Logging
{
    public class HighResolutionTimer
    {
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        private static readonly double TimerFrequency;

        static HighResolutionTimer()
        {
            TimerFrequency = Stopwatch.Frequency;
        }

        private bool _active;
        private long _startTime;
        private long _stopTime;
        private long _totalTicks;

        public long StartTime { get { return _startTime; } set { _startTime = value; } }
        public long StopTime { get { return _stopTime; } set { _stopTime = value; } }

        /// <summary>
        /// Converts ticks to time by dividing by the frequency. For example, 25,000,000 ticks at
        /// 10,000,000 per second gives 2.5 s, or 2500 ms. The setters overwrite the total and
        /// truncate it to whole ticks.
        /// </summary>
        public double TotalMilliseconds { get { return _totalTicks / TimerFrequency * 1000; } set { _totalTicks = (long)(value * TimerFrequency / 1000); } }
        public double TotalSeconds { get { return _totalTicks / TimerFrequency; } set { _totalTicks = (long)(value * TimerFrequency); } }

        public static long Ticks { get { long val; QueryPerformanceCounter(out val); return val; } }

        /// <summary>
        /// A second Start while the timer is running is ignored, so the first start time stands.
        /// Nothing here resets the total, so successive Start/Stop pairs add up.
        /// </summary>
        public void Start()
        {
            if (_active)
                return;

            _active = true;
            _startTime = Ticks;
            _stopTime = 0;
        }

        public void Stop()
        {
            if (!_active)
                return;

            _active = false;
            _stopTime = Ticks;
            _totalTicks += _stopTime - _startTime;
        }
    }
}
