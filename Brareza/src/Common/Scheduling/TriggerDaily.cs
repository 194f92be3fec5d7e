using System;

namespace Brareza.Common.Scheduling
{
    public class TriggerDaily : TriggerByTime
    {
        private int _interval = 1;

        internal override int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        internal override RepeatType Kind
        {
            get { return RepeatType.Daily; }
        }

        internal override int OldType
        {
            get { return 1; }
        }

        internal override bool RunsOn(DateTime day, DateTime start)
        {
            return (day - start.Date).Days % Math.Max(1, _interval) == 0;
        }
    }
}
