/*
 * Forwards trace messages to the verbose activity log only when LogSeverity is above zero, so the
 * default of zero drops them.
 */
using Alvovio.Installation.Logging;

namespace Alvovio.Installation.Xml
{
    public class Log
    {
        public static int LogSeverity = 0;

        public static void WriteTrace(string message)
        {
            if (LogSeverity > 0)
            {
                LogActivity.ReportVerbose(message);
            }
        }
    }
}
