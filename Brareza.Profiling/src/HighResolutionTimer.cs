using System;
using System.Diagnostics;

namespace Brareza.Profiling
{
    /// <summary>
    /// Defines a high resolution timer.
    /// </summary>
    public class HighResolutionTimer
    {
        // Used to convert between UTC and high resolution counter.
        private static DateTime syncTime;
        private static long syncTicks;

        /// <summary>
        /// Static constructor.
        /// </summary>
        static HighResolutionTimer()
        {
            // Get high resolution timer frequency (the performance counter's where there is one).
            frequency = Stopwatch.Frequency;

            // Get high resolution clock (equivalent to current time).
            syncTime = DateTime.UtcNow;
            // Pairs the counter value with the UTC instant so later counter readings can be mapped
            // back to clock time.
            syncTicks = Ticks;
        }

        /// <summary>
        /// Calculates UTC from ticks.
        /// </summary>
        /// <param name="ticks">Ticks.</param>
        /// <returns>UTC.</returns>
        public static DateTime ConvertTicksToTimeUtc( long ticks )
        {
            // Calculate time (in high resolution timer ticks) elapsed since
            // since "now" (when the class was created).
            long high_res_ticks_elapsed = ticks - syncTicks;

            // Calculate time (in 100 nanosecond ticks) elapsed since then.
            double low_res_ticks_elapsed
                = (double)high_res_ticks_elapsed / (double)frequency * (double)TimeSpan.TicksPerSecond;

            // Add elapsed time to "now" to get the actual UTC.
            return syncTime.AddTicks( (long)low_res_ticks_elapsed );
        }

        /// <summary>
        /// Calculates UTC from ticks.
        /// </summary>
        /// <returns>UTC.</returns>
        public static DateTime ConvertTicksToTimeUtc()
        {
            return ConvertTicksToTimeUtc( Ticks );
        }

        /// <summary>
        /// Calculates ticks from UTC.
        /// </summary>
        /// <param name="dateTime">UTC.</param>
        /// <returns>Ticks.</returns>
        public static long ConvertTimeUtcToTicks( DateTime dateTime )
        {
            // Calculate time (in 100 nanosecond ticks) elapsed since "now" (when the class was created).
            TimeSpan timestamp_adjusted = dateTime - syncTime;

            // Calculate time (in high resolution timer ticks) elapsed since then.
            double high_res_ticks = timestamp_adjusted.Ticks / (double)TimeSpan.TicksPerSecond * frequency;

            // Inverse of ConvertTicksToTimeUtc, up to truncation in both directions.
            return syncTicks + (long)high_res_ticks;
        }

        private long startTime;
        private long stopTime;
        private bool active;
        /// <summary>
        /// Accumulates over repeated Start/Stop pairs; it is not reset by Start.
        /// </summary>
        private long totalTicks; // This is in high-resolution-ticks and NOT 100-nanosecond ticks like DateTimes.
        private static long frequency;

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public long StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// Gets or sets the stop time.
        /// </summary>
        /// <value>The stop time.</value>
        public long StopTime
        {
            get { return stopTime; }
            set { stopTime = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="HighResolutionTimer"/> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

        /// <summary>
        /// Gets or sets the total ticks.
        /// </summary>
        /// <value>The total ticks.</value>
        public long TotalTicks
        {
            get { return totalTicks; }
            set { totalTicks = value; }
        }

        /// <summary>
        /// Gets or sets the total milliseconds.
        /// </summary>
        /// <value>The total milliseconds.</value>
        public double TotalMilliseconds
        {
            get { return (double)totalTicks / (double)frequency * 1000d; }
            // Example: 2.5 ms at frequency 3,000,000 stores 7,500 counter ticks.
            set { totalTicks = (long)( (double)value * (double)frequency / 1000d ); }
        }

        /// <summary>
        /// Gets or sets the total seconds.
        /// </summary>
        /// <value>The total seconds.</value>
        public double TotalSeconds
        {
            get { return (double)totalTicks / (double)frequency; }
            set { totalTicks = (long)( (double)value * (double)frequency ); }
        }

        /// <summary>
        /// Starts the timer
        /// </summary>
        public void Start()
        {
            // Do nothing if timer is already running.
            if ( active )
            {
                return;
            }

            // Start timer by getting the current ticks value.
            active = true;
            startTime = Ticks;
            // Zero marks that no stop has been taken for the current run.
            stopTime = 0;
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        public void Stop()
        {
            // Do nothing if timer isn't already running.
            if ( !active )
            {
                return;
            }

            // Stop timer by getting the ticks value and
            // calculating the diff and adding the elapsed
            // tick count.
            active = false;
            stopTime = Ticks;
            // Adds this interval to earlier ones, so the timer measures total active time across
            // runs.
            totalTicks += ( stopTime - startTime );
        }

        /// <summary>
        /// Gets the counter frequency.
        /// </summary>
        /// <value>The frequency.</value>
        public static long Frequency
        {
            get
            {
                return frequency;
            }
        }

        /// <summary>
        /// Gets the current counter value.
        /// </summary>
        /// <value>The ticks.</value>
        public static long Ticks
        {
            get
            {
                return Stopwatch.GetTimestamp();
            }
        }
    }
} // End Namespace
