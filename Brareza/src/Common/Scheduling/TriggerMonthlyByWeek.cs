using System;
using System.Collections.Generic;

namespace Brareza.Common.Scheduling
{
    public class TriggerMonthlyByWeek : TriggerByTime
    {
        public List<DayOfWeek> DaysToRun { get; set; }

        public List<WeekOfMonth> WeeksToRun { get; set; }

        public TriggerMonthlyByWeek()
        {
            DaysToRun = new List<DayOfWeek>();
            WeeksToRun = new List<WeekOfMonth>();
        }

        internal override List<DayOfWeek> Days
        {
            get { return DaysToRun; }
        }

        internal override List<WeekOfMonth> Weeks
        {
            get { return WeeksToRun; }
        }

        internal override RepeatType Kind
        {
            get { return RepeatType.MonthlyByWeek; }
        }

        internal override int OldType
        {
            get { return 4; }
        }

        internal override bool RunsOn(DateTime day, DateTime start)
        {
            if (!DaysToRun.Contains(day.DayOfWeek))
            {
                return false;
            }
            WeekOfMonth? week = WeekOf(day);
            return (week.HasValue && WeeksToRun.Contains(week.Value)) || (WeeksToRun.Contains(WeekOfMonth.Last) && IsLastWeek(day));
        }
    }
}
