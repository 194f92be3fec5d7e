/*
 * Reports operation status as event-log entries under the "OperationProgress" source and drops
 * severities that fail IsLoggableSeverity. Progress updates and stop requests are accepted and
 * ignored.
 */
using System;
using System.Globalization;
using Brareza.Diagnostics.Logging;
using Brareza.NS.Logging;
using EventLog = Brareza.NS.Logging.EventLog;

namespace Brareza.NS.StatusMessage
{
    public class OperatinStatusTrace : IOperationStatus, IStoppableOperation
    {
        protected int DefaultTraceLevel { get; private set; }

        /// <summary>
        /// defaultLevel is the severity used by the Send overload that takes only a message and
        /// arguments.
        /// </summary>
        public OperatinStatusTrace( int defaultLevel )
        {
            DefaultTraceLevel = defaultLevel;
        }


        public void Stop()
        {
        }

        /// <summary>
        /// Always reads false and discards writes, so callers polling for cancellation never see a
        /// stop.
        /// </summary>
        public bool IsStopRequested
        {
            get
            {
                return false;
            }
            set
            {
            }
        }


        public void Send(Type resourceClass, string prefix, int e, string message, params object[] args )
        {
            if (!e.IsLoggableSeverity() )
                return;
            // The text is requested in the invariant culture rather than the caller's current
            // culture.
            var msg = LocalizableInterpocessMessage.GetText(resourceClass, prefix, CultureInfo.InvariantCulture, message, args);
            EventLog.ReportEvent(e,"OperationProgress",msg);
        }

        public void Send(string prefix, int e, string message, params object[] args)
        {
            if (!e.IsLoggableSeverity())
                return;
  
            // Formatting happens only when arguments exist, so a message with literal braces and
            // no arguments is logged as it is.
            if( args != null && args.Length>0 )
                message = string.Format(message, args);
            EventLog.ReportEvent(e, "OperationProgress", Brareza.Diagnostics.Utility.StringOps.Choose(new []{prefix})+message);
        }

        public void Send(string message, params object[] args)
        {
            Send(string.Empty, DefaultTraceLevel, message, args );
        }

        public void Progress(long min, long max, long current, OperationProgress.EUnits e, LocalizableInterpocessMessage label)
        {
        }

        public void Progress(OperationProgress now)
        {
        }
    }
}
