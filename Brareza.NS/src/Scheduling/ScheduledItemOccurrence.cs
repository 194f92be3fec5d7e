using System;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// One run of a scheduled item: when it starts and, for a run that lasts, when it ends.
	/// </summary>
	[Serializable]
	public class ScheduledItemOccurrence
	{
		public ScheduledItemOccurrence(DateTime startTime, DateTime? endTime)
		{
			StartTime = startTime;
			EndTime = endTime;
		}

		public DateTime StartTime { get; private set; }

		public DateTime? EndTime { get; private set; }
	}
}
