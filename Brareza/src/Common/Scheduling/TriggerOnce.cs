using System;

namespace Brareza.Common.Scheduling
{
    public class TriggerOnce : TriggerByTime
    {
        internal override RepeatType Kind
        {
            get { return RepeatType.Once; }
        }

        internal override int OldType
        {
            get { return 0; }
        }

        internal override bool RunsOn(DateTime day, DateTime start)
        {
            return day == start.Date;
        }
    }
}
