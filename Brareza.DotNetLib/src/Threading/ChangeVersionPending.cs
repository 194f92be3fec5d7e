/*
 * Tracks a pending version counter against a completed version so callers can tell whether work
 * requested since the last finished run is still outstanding. Increment raises the pending version
 * and passes a sample to SpeedCalc. A worker keeps the number it got, and Done makes that number
 * current only if no newer increment has arrived since. The comparisons and updates of the two
 * fields run under a lock on the instance.
 */
using System;
using System.Threading;
using Brareza.DotNetLib.Constructs;

namespace Brareza.DotNetLib.Threading
{
    public class ChangeVersionPending
    {
        private long _pendingVersion;
        private long _currentVersion;

        internal readonly SamplingSpeedCalc SpeedCalc = new SamplingSpeedCalc();
        public long PendingVersion {
            get { return System.Threading.Interlocked.Read(ref _pendingVersion); }
        }

        public long CurrentVersion {
            get { return System.Threading.Interlocked.Read(ref _currentVersion); }
        }

        public bool IsPending()
        {
            bool lockTaken = false;
            try {
                Monitor.Enter(this, ref lockTaken); 
                // For example, pending 5 and current 3 gives true.
                return _pendingVersion > _currentVersion;
            }
            finally {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        public bool IsPending(long pendingVersion)
        {
            bool lockTaken = false;
            try {
                Monitor.Enter(this, ref lockTaken); 
                // True only if no Increment has happened since the caller obtained pendingVersion.
                return _pendingVersion == pendingVersion;
            }
            finally {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        public long Increment()
        {
            bool lockTaken = false;
            try {
                Monitor.Enter(this, ref lockTaken);
                // Passes a count of 1 and the current UTC ticks to SpeedCalc.
                SpeedCalc.Next(1L, DateTime.UtcNow.Ticks);
                return System.Threading.Interlocked.Increment(ref _pendingVersion);
            }
            finally {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        public bool Done(long pendingVersion)
        {
            var b = false;
            bool lockTaken = false;
            try {
                Monitor.Enter(this, ref lockTaken);
                // For example, a worker that ran for version 4 calls Done(4) after pending has
                // moved to 5. It gets false and current stays unchanged, so IsPending() keeps
                // returning true.
                b = _pendingVersion == pendingVersion;
                if (b)
                    _currentVersion = pendingVersion;
                return b;
            }
            finally {
                if (lockTaken)
                    Monitor.Exit(this);
            }
        }

        public override string ToString()
        {
            // Reads both fields without the lock, so the two numbers may come from different
            // moments.
            return "pending=" + _pendingVersion.ToString("N00") + ", current=" + _currentVersion.ToString("N00");
        }
    }
}
