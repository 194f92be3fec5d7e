using System;
using System.Collections.Generic;
using System.Xml;
using Sched = Brareza.Common.Scheduling;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// A schedule as the calendar shows it: its triggers, each in effect over the schedule's period, and the runs they give.
	/// Read from and written to common-schedule XML; the occurrence rules are those of Brareza.Common.Scheduling.
	/// </summary>
	[Serializable]
	public class CalendarSchedule
	{
		private readonly List<Trigger> _triggers = new List<Trigger>();

		public Trigger[] Triggers
		{
			get { return _triggers.ToArray(); }
		}

		public void Add(Trigger trigger)
		{
			if (trigger == null)
				throw new ArgumentNullException("trigger");
			_triggers.Add(trigger);
		}

		public static CalendarSchedule FromCommonScheduleObject(Sched.Schedule schedule)
		{
			var result = new CalendarSchedule();
			TriggerTimeZoneSetting zone = schedule.TimeZone == Sched.Schedule.TimeZoneMode.UTC ? TriggerTimeZoneSetting.UTC
				: schedule.TimeZone == Sched.Schedule.TimeZoneMode.Server ? TriggerTimeZoneSetting.Server : TriggerTimeZoneSetting.Agent;
			foreach (Sched.Trigger trigger in schedule.Triggers)
				result.Add(new Trigger(trigger, schedule.StartDate, schedule.EndDate, zone));
			return result;
		}

		public static CalendarSchedule FromScheduleXml(string scheduleXml)
		{
			var schedule = new Sched.Schedule();
			schedule.FromXml(scheduleXml);
			return FromCommonScheduleObject(schedule);
		}

		public static CalendarSchedule FromScheduleXml(XmlNode scheduleNode)
		{
			var element = scheduleNode as XmlElement ?? (scheduleNode as XmlDocument)?.DocumentElement;
			if (element == null)
				throw new ArgumentException("A schedule element is required.", "scheduleNode");
			var schedule = new Sched.Schedule();
			schedule.FromXml(element);
			return FromCommonScheduleObject(schedule);
		}

		/// <summary>
		/// The calendar's stored form: a &lt;calendar&gt; element holding one schedule element per trigger.
		/// </summary>
		public string ToCalendarXml()
		{
			var doc = new XmlDocument();
			XmlElement root = doc.CreateElement("calendar");
			doc.AppendChild(root);
			foreach (Trigger trigger in _triggers)
			{
				var fragment = doc.CreateDocumentFragment();
				fragment.InnerXml = trigger.ToSchedule().ToXml(Sched.Schedule.XmlFormat.Extended);
				XmlElement element = (XmlElement)root.AppendChild(fragment.FirstChild);
				element.SetAttribute("timeZoneSetting", trigger.TimeZoneSetting.ToString());
			}
			return doc.OuterXml;
		}

		public static CalendarSchedule FromCalendarXml(string calendarXml)
		{
			var doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(calendarXml);
			var result = new CalendarSchedule();
			foreach (XmlElement element in doc.DocumentElement.ChildNodes)
			{
				var schedule = new Sched.Schedule();
				schedule.FromXml(element);
				TriggerTimeZoneSetting zone;
				if (!Enum.TryParse(element.GetAttribute("timeZoneSetting"), out zone))
					zone = TriggerTimeZoneSetting.Agent;
				foreach (Sched.Trigger trigger in schedule.Triggers)
					result.Add(new Trigger(trigger, schedule.StartDate, schedule.EndDate, zone));
			}
			return result;
		}

		/// <summary>
		/// The earliest run of any trigger at or after the time; null when there is none.
		/// </summary>
		public ScheduledItemOccurrence GetNextOccurrenceForSchedule(DateTime from)
		{
			ScheduledItemOccurrence next = null;
			foreach (Trigger trigger in _triggers)
			{
				ScheduledItemOccurrence run = trigger.GetNextOccurrence(from);
				if (run != null && (next == null || run.StartTime < next.StartTime))
					next = run;
			}
			return next;
		}

		public ScheduledItemOccurrenceGroup[] GetOccurrencesForSchedule(DateTime start, DateTime end)
		{
			var groups = new List<ScheduledItemOccurrenceGroup>();
			foreach (Trigger trigger in _triggers)
				groups.Add(new ScheduledItemOccurrenceGroup(trigger, trigger.GetOccurrences(start, end)));
			return groups.ToArray();
		}

		public bool IsAtRepetitionThreshold(TimeSpan frequencyThreshold)
		{
			return _triggers.Exists(t => t.IsAtRepetitionThreshold(frequencyThreshold));
		}
	}
}
