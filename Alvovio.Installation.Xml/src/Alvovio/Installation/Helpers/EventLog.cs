using Alvovio.Installation.Logging;
using Brareza.Diagnostics.Logging;

namespace Alvovio.Installation.Helpers
{
    /// <summary>
    /// Set as Brareza.Diagnostics.Logging.EventLog.Logger, it hands the server code's reports to the installation log.
    /// </summary>
    public class EventLog : ILogger
    {
        public int ReportEvent(int severity, string source, string message)
        {
            return LogActivity.BrireRenReportEvent(severity, source, message);
        }
    }
}
