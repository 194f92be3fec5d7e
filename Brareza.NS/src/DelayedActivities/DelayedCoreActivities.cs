using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Brareza.NS.ItemTaskManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.DelayedActivities
{
	/// <summary>
	/// Activities put off to a start time, and while the server's task managers are paused: a queued activity runs once
	/// Core.PauseNSTaskManagers is off and its start time has come. The queue lives in this process.
	/// </summary>
	public static class DelayedCoreActivities
	{
		private sealed class QueuedActivity
		{
			public Guid GroupGuid;
			public Guid Key;
			public DateTime StartTimeUtc;
			public Action Run;
		}

		private const int PollMilliseconds = 5000;
		private static readonly List<QueuedActivity> s_queue = new List<QueuedActivity>();
		private static Timer s_timer;

		/// <summary>
		/// Queues a start of the item task; with Singleton a task already queued in the group is queued once (the latest arguments win).
		/// </summary>
		public static void QueueItemTask(Guid groupGuid, Guid itemTaskGuid, EDelayedCoreActivity options, DateTime startTimeUtc, Hashtable arguments)
		{
			Queue(groupGuid, itemTaskGuid, options, startTimeUtc, () => ItemTaskManager.Start(itemTaskGuid, arguments));
		}

		/// <summary>
		/// Queues the instance's ExecuteDelayedActivity under the activity guid; with Singleton an activity already queued is queued once.
		/// </summary>
		public static void QueueExecuteInstance(Guid activityGuid, IDelayedActivity instance, EDelayedCoreActivity options, DateTime startTimeUtc)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");
			Queue(activityGuid, activityGuid, options, startTimeUtc, () => instance.ExecuteDelayedActivity(null));
		}

		private static void Queue(Guid groupGuid, Guid key, EDelayedCoreActivity options, DateTime startTimeUtc, Action run)
		{
			lock (s_queue)
			{
				if ((options & EDelayedCoreActivity.Singleton) != 0)
					s_queue.RemoveAll(q => q.GroupGuid == groupGuid && q.Key == key);
				s_queue.Add(new QueuedActivity { GroupGuid = groupGuid, Key = key, StartTimeUtc = startTimeUtc, Run = run });
				if (s_timer == null)
					s_timer = new Timer(RunDue, null, PollMilliseconds, PollMilliseconds);
			}
		}

		private static void RunDue(object state)
		{
			if (Configuration.Core.PauseNSTaskManagers)
				return;

			List<QueuedActivity> due;
			lock (s_queue)
			{
				DateTime now = DateTime.UtcNow;
				due = s_queue.FindAll(q => q.StartTimeUtc <= now);
				s_queue.RemoveAll(due.Contains);
			}
			foreach (QueuedActivity queued in due)
			{
				try
				{
					queued.Run();
				}
				catch (Exception e)
				{
					EventLog.ReportException("Failed to run the delayed activity " + queued.Key, e);
				}
			}
		}
	}
}
