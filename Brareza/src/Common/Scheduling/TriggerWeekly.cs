using System;
using System.Collections.Generic;

namespace Brareza.Common.Scheduling
{
    public class TriggerWeekly : TriggerByTime
    {
        private int _interval = 1;

        public List<DayOfWeek> DaysToRun { get; set; }

        public TriggerWeekly()
        {
            DaysToRun = new List<DayOfWeek>();
        }

        internal override int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        internal override List<DayOfWeek> Days
        {
            get { return DaysToRun; }
        }

        internal override RepeatType Kind
        {
            get { return RepeatType.Weekly; }
        }

        internal override int OldType
        {
            get { return 2; }
        }

        internal override bool RunsOn(DateTime day, DateTime start)
        {
            DateTime firstWeek = start.Date.AddDays(-(int)start.DayOfWeek);
            int weeks = (day - firstWeek).Days / 7;
            return DaysToRun.Contains(day.DayOfWeek) && weeks % Math.Max(1, _interval) == 0;
        }
    }
}
