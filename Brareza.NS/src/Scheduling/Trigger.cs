using System;
using System.Collections.Generic;
using Sched = Brareza.Common.Scheduling;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// One trigger of a schedule (a common-schedule trigger) with the period it is in effect and the time zone its times are in.
	/// </summary>
	[Serializable]
	public class Trigger
	{
		private const int SearchYears = 5;

		public Trigger(Sched.Trigger trigger, DateTime inEffectFrom, DateTime? inEffectUntil, TriggerTimeZoneSetting timeZoneSetting)
		{
			if (trigger == null)
				throw new ArgumentNullException("trigger");
			CommonTrigger = trigger;
			InEffectFrom = inEffectFrom;
			InEffectUntil = inEffectUntil;
			TimeZoneSetting = timeZoneSetting;
		}

		public Sched.Trigger CommonTrigger { get; private set; }

		public DateTime InEffectFrom { get; private set; }

		public DateTime? InEffectUntil { get; private set; }

		public TriggerTimeZoneSetting TimeZoneSetting { get; private set; }

		public bool Enabled
		{
			get { return CommonTrigger.Enabled; }
		}

		internal Sched.Schedule ToSchedule()
		{
			var schedule = new Sched.Schedule
			{
				StartDate = InEffectFrom,
				EndDate = InEffectUntil,
				TimeZone = TimeZoneSetting == TriggerTimeZoneSetting.UTC ? Sched.Schedule.TimeZoneMode.UTC
					: TimeZoneSetting == TriggerTimeZoneSetting.Server ? Sched.Schedule.TimeZoneMode.Server : Sched.Schedule.TimeZoneMode.Local
			};
			schedule.AddTrigger(CommonTrigger);
			return schedule;
		}

		/// <summary>
		/// The runs from start to end (inclusive); a run lasts the trigger's duration when it has one.
		/// </summary>
		public ScheduledItemOccurrence[] GetOccurrences(DateTime start, DateTime end)
		{
			var timed = CommonTrigger as Sched.TriggerByTime;
			TimeSpan duration = timed != null && timed.Repetition == TimeSpan.Zero ? timed.Duration : TimeSpan.Zero;
			var result = new List<ScheduledItemOccurrence>();
			foreach (DateTime run in ToSchedule().GetOccurrences(start, end))
				result.Add(new ScheduledItemOccurrence(run, duration > TimeSpan.Zero ? run + duration : (DateTime?)null));
			return result.ToArray();
		}

		/// <summary>
		/// The first run at or after the time (looking up to five years ahead); null when there is none.
		/// </summary>
		public ScheduledItemOccurrence GetNextOccurrence(DateTime from)
		{
			for (int year = 0; year < SearchYears; year++)
			{
				DateTime start = from.AddYears(year);
				ScheduledItemOccurrence[] runs = GetOccurrences(start, start.AddYears(1));
				if (runs.Length > 0)
					return runs[0];
				if (InEffectUntil.HasValue && InEffectUntil.Value < start)
					break;
			}
			return null;
		}

		/// <summary>
		/// True when the trigger repeats within a day at the threshold or more often.
		/// </summary>
		public bool IsAtRepetitionThreshold(TimeSpan frequencyThreshold)
		{
			var timed = CommonTrigger as Sched.TriggerByTime;
			return timed != null && timed.Repetition > TimeSpan.Zero && timed.Repetition <= frequencyThreshold;
		}
	}
}
