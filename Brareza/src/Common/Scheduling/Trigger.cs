using System;
using System.Collections.Generic;

namespace Brareza.Common.Scheduling
{
    public abstract class Trigger
    {
        public bool AtExactEventOnly { get; set; }

        public bool Enabled { get; set; } = true;

        internal abstract RepeatType Kind { get; }

        internal abstract int OldType { get; }

        internal virtual int Interval
        {
            get { return 1; }
            set { }
        }

        internal virtual List<DayOfWeek> Days
        {
            get { return null; }
        }

        internal virtual List<WeekOfMonth> Weeks
        {
            get { return null; }
        }

        internal virtual List<Month> Months
        {
            get { return null; }
        }

        internal virtual List<int> Dates
        {
            get { return null; }
        }

        internal virtual bool RunsOn(DateTime day, DateTime start)
        {
            return false;
        }

        internal static Trigger Create(RepeatType kind)
        {
            switch (kind)
            {
                case RepeatType.Once: return new TriggerOnce();
                case RepeatType.Daily: return new TriggerDaily();
                case RepeatType.Weekly: return new TriggerWeekly();
                case RepeatType.MonthlyByWeek: return new TriggerMonthlyByWeek();
                case RepeatType.YearlyByWeek: return new TriggerYearlyByWeek();
                case RepeatType.MonthlyByDate: return new TriggerMonthlyByDate();
                case RepeatType.YearlyByDate: return new TriggerYearlyByDate();
                case RepeatType.Logon: return new TriggerLogon();
                default: return new TriggerStartup();
            }
        }

        internal static WeekOfMonth? WeekOf(DateTime day)
        {
            int ordinal = (day.Day - 1) / 7 + 1;
            return ordinal <= 4 ? (WeekOfMonth)ordinal : (WeekOfMonth?)null;
        }

        internal static bool IsLastWeek(DateTime day)
        {
            return day.Day + 7 > DateTime.DaysInMonth(day.Year, day.Month);
        }
    }
}
