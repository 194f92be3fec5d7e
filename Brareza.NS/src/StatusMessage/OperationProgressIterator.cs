/*
 * Wraps another IOperationStatus with its own OperationProgress, Now, so a loop can call Next to
 * advance the count and have it forwarded as progress. Progress and text messages both pass
 * through CanSendNow, which waits out StartupDelay and then consults NextCheck. With no inner
 * status, text goes to the event log and progress is dropped. Flush pushes the last state past
 * that gate, and Dispose flushes before detaching the inner status.
 */
using System;
using System.Globalization;
using Brareza.Common.Threading;
using Brareza.Diagnostics.Logging;
using Brareza.NS.Logging;
using EventLog = Brareza.NS.Logging.EventLog;

namespace Brareza.NS.StatusMessage
{
    public class OperationProgressIterator : IOperationStatus, IStoppableOperation, IDisposable
    {
        // ReSharper disable ConvertToAutoProperty
        public readonly OperationProgress Now;
        public readonly TimeoutCheck NextCheck = new TimeoutCheck( (long)1e7, true);
        // ReSharper restore ConvertToAutoProperty

        public OperationProgressIterator(IOperationStatus opStatus, long min, long max, long current, OperationProgress.EUnits e)
        {
            Now = new OperationProgress(min, max, current, e);
            Status = opStatus;
        }

        public OperationProgressIterator(IOperationStatus opStatus, long max, OperationProgress.EUnits e) : this(opStatus, 0, max, 0, e)
        {}

        public OperationProgressIterator(IOperationStatus opStatus, long max) : this(opStatus, max, OperationProgress.EUnits.Items)
        {}

        IOperationStatus Status{ get; set; }

        public LocalizableInterpocessMessage Label
        {
            get { return Now != null ? Now.Label : null;}
            set {Now.Label = value; }
        }

        /// <summary>
        /// delay before first log
        /// </summary>
        public int StartupDelay{ get; set; }


        public void Stop()
        {
            if (Status != null)
                Status.Stop();
        }

        public bool IsStopRequested
        {
            get
            {
                return Status != null && Status.IsStopRequested;
            }
            set
            {
                if (Status != null)
                    Status.IsStopRequested = value;
            }
        }

        bool CanSendNow()
        {
            // Calls made inside the startup delay return before NextCheck is consulted.
            if (StartupDelay > 0)
            {
                if ((DateTime.UtcNow - Now.CreateTime).TotalSeconds < StartupDelay)
                    return false;
                // Once the delay has passed it is cleared, so later calls skip this clock check.
                StartupDelay = 0;
            }
            return NextCheck.IsReady(true);
        }

        public void Send(Type resourceClass, string prefix, int e, string message, params object[] args)
        {
            if(!CanSendNow())
                return;
            if( Status != null )
                Status.Send(resourceClass, prefix, e, message, args );
            else
            {
                // Without an inner status, the same severity filter and invariant-culture
                // event-log entry as in OperatinStatusTrace apply.
                if (!e.IsLoggableSeverity())
                    return;
                var msg = LocalizableInterpocessMessage.GetText(resourceClass, prefix, CultureInfo.InvariantCulture, message, args);
                EventLog.ReportEvent(e, "OperationProgress", msg);
            }

        }

        public void Send(string prefix, int e, string message, params object[] args)
        {
            if (!CanSendNow())
                return;

            if (Status != null)
                Status.Send(prefix, e, message, args);
            else
            {
                if (!e.IsLoggableSeverity())
                    return;

                if (args != null && args.Length > 0)
                    message = string.Format(message, args);

                EventLog.ReportEvent(e, "OperationProgress", Brareza.Diagnostics.Utility.StringOps.Choose(new[] { prefix }) + message);
            }
        }

        public void Send(string message, params object[] args)
        {
            // Messages given without a severity are logged at trace severity.
            Send(string.Empty, EventLog.SEVERITY_TRACE, message, args);
        }

        /// <summary>
        /// Returns the progress of an OperationProgress or of a nested iterator's Now, and null for
        /// any other status.
        /// </summary>
        static OperationProgress GetOp( IOperationStatus status )
        {
            var op = status as OperationProgress;
            if (op != null)
                return op;
            var opi = status as OperationProgressIterator;
            if (opi != null)
                return opi.Now;
            return null;
        }

        public void Flush()
        {
            if (Status != null)
            {
                // A nested iterator is advanced by zero, which bumps its version and sends its
                // state through its own gate. Any other status receives the progress directly,
                // bypassing CanSendNow, and falls back to Now.
                var opi = Status as OperationProgressIterator;
                if (opi != null)
                    opi.Next(0);
                else
                    Status.Progress(GetOp(Status) ?? Now);
            }
        }

        public void Progress(OperationProgress now)
        {
            if (Status != null)
            {
                if (!CanSendNow())
                    return;
                Status.Progress(now);
            }
        }

        public bool IsOneStep
        {
            // True for spans of zero or one, such as Min 0 with Max 1.
            get { return Now.Range <= 1; }
        }


        public string Prefix
        {
            get
            {
                // Counters show only the position, with no trailing space. Otherwise Min 0, Max 10
                // and Current 3 give "[3 / 10] ", and equal bounds give an empty prefix.
                if (Now.IsCounter)
                    return string.Format("[{0}]", Now.Position);
                return Now.Max == Now.Min ? string.Empty : string.Format("[{0} / {1}] ", Now.Position, Now.Range);
            }
        }


        public static bool IsCancel( IOperationStatus op, Func<bool> isCancel )
        {
            // A stop request on the status is checked before the callback is invoked, and having
            // neither means not cancelled.
            if (op != null && op.IsStopRequested)
                return true;
            return isCancel != null && isCancel();
        }

        public bool IsCancel(Func<bool> isCancel)
        {
            return IsCancel(Status, isCancel );
        }


        public bool IsCancel()
        {
            return IsCancel( Status, null );
        }

        /// <summary>
        /// Shows the next operation number
        /// </summary>
        public void Next(long inc)
        {
            Now.Current += inc;
            // Version rises on every call, including inc 0, so states with equal Current still
            // differ in Equals and ShouldUpdate.
            ++Now.Version;
            Progress(Now);
        }

        public void Next()
        {
            Next( 1 );
        }



        protected virtual void Dispose( bool both )
        {
            // Flushing before detaching delivers the last state to the inner status. Afterwards
            // Send falls back to the event log, Progress does nothing and IsStopRequested reads
            // false.
            Flush();
            Status = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
