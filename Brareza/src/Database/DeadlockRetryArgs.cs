/*
 * Holds the state of a retry loop for failed database updates: the attempt number, the last
 * exception, a retry cap and the total time slept. Callers record each failure through Update,
 * which the public constructors also call, and then call SleepBeforeRetry. SleepBeforeRetry asks
 * AdviceSleepBeforeRetry for a delay that grows with the attempt count and with the time already
 * slept.
 */
using System;
using Brareza.Diagnostics.Utility;
using Brareza.Profiling.Threading;

namespace Brareza.Database
{
    /// <summary>
    /// Helper arguments to enable retrying failed database updates.
    /// </summary>
    public class DeadlockRetryArgs
    {
        /// <summary>
        /// A maxRetries of zero or less means no practical cap (int.MaxValue). A negative
        /// defaultDelay falls back to 100 ms, which AdviceSleepBeforeRetry uses when it is given a
        /// negative step.
        /// </summary>
        internal DeadlockRetryArgs(string name, int maxRetries = -1, int defaultDelay = -1)
        {
            Name = name;
            MaxRetries = maxRetries <= 0 ? int.MaxValue : maxRetries;
            DefaultDelay = defaultDelay < 0 ? 100 : defaultDelay;
        }

        public DeadlockRetryArgs(int retryCount, Exception ex)
            : this(null, -1, -1)
        {
            Update(retryCount, ex);
        }

        public DeadlockRetryArgs(int retryCount, int maxRetryCount, Exception ex)
            : this(null, maxRetryCount, -1)
        {
            Update(retryCount, ex);
        }

        /// <summary>
        /// Captured in local time when the instance is created, so the total time in ToString
        /// covers the whole retry sequence.
        /// </summary>
        public readonly DateTime FirstRetryTime = DateTime.Now;

        public int MaxRetries { get; internal set; }

        public int RetryCount { get; internal set; }

        public Exception Exception { get; internal set; }

        public TimeSpan SleptRetrying { get; internal set; } = TimeSpan.Zero;

        private string _name;

        public string Name
        {
            get
            {
                return _name ?? "Deadlock";
            }
            set
            {
                // Empty input is stored as null, so the getter falls back to "Deadlock".
                _name = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        public int DefaultDelay { get; }

        public override string ToString()
        {
            var now = DateTime.Now;
            // The cap appears only when it was set explicitly, and the sleep total only after the
            // first retry.
            return "attempts=" + RetryCount.ToString("N00") +
                (MaxRetries > 0 && MaxRetries != int.MaxValue ? "/" + MaxRetries.ToString("N00") : string.Empty) + ", " +
                "started=" + FirstRetryTime.ToLongTimeString() +
                (RetryCount > 1 ? ", sleep=" + SleptRetrying.ToString() : null) +
                ", total time=" + (now - FirstRetryTime).ToString();
        }

        public int AdviceSleepBeforeRetry(int stepMs)
        {
            if (stepMs < 0) stepMs = DefaultDelay;

            // Example: RetryCount 3, stepMs 100 and 200 ms already slept give min(300 + 200,
            // 30000) = 500 ms before the random addition; the cap is 30000 ms unless stepMs is
            // larger.
            var sleep = Math.Min(RetryCount * stepMs + (int)SleptRetrying.TotalMilliseconds, Math.Max(stepMs, 30000));
            return sleep + RandomOps.Next(50);
        }

        public void SleepBeforeRetry(int stepMs, bool updateSleepTime)
        {
            // No sleep happens once the retry count has reached the cap.
            if (RetryCount >= MaxRetries) return;

            int sleeptime = Math.Max(1, AdviceSleepBeforeRetry(stepMs));

            var startTime = updateSleepTime ? DateTime.UtcNow : DateTime.MinValue;
            try
            {
                ProfilingPerformance.Sleep(sleeptime, true);
            }
            finally
            {
                // This sits in finally so the time spent is recorded even if the sleep throws.
                if (updateSleepTime)
                {
                    SleptRetrying += DateTime.UtcNow - startTime;
                }
            }
        }

        public void SleepBeforeRetry(int stepMs)
        {
            SleepBeforeRetry(stepMs, false);
        }

        [Obsolete("Not used and out of design. QR @ 2020/08/26")]
        public static DeadlockRetryArgs Next(DeadlockRetryArgs current, int retry, int max, Exception ex)
        {
            if (current == null)
                return new DeadlockRetryArgs(retry, max, ex);

            current.RetryCount = retry;
            current.MaxRetries = max;
            current.Exception = ex;
            return current;
        }

        internal DeadlockRetryArgs Update(int step, Exception ex)
        {
            RetryCount = step;
            Exception = ex;
            return this;
        }
    }
}
