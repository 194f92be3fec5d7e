/*
 * Null-safe extension that makes the manager check for new tasks, and logs a profile event at
 * Medium verbosity.
 */
using Brareza.NS.Logging;

namespace Brareza.TaskManagement.ServerTasks
{
	internal static class ServerTaskManagerExtensions
	{
		public static void ScheduleProcessing (this ServerTaskManager me) {
			if (me == null) return;
			
			me.CheckForNewTasks ();
			if (ServerTaskVerboseLevel.Medium) {
				EventLog.ReportProfile("(Wakeup) execution engine check signaled", me.LoggingSource);
			}
		}
	}
}
