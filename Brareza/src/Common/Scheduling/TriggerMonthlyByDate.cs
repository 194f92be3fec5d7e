using System;
using System.Collections.Generic;

namespace Brareza.Common.Scheduling
{
    public class TriggerMonthlyByDate : TriggerByTime
    {
        public List<int> DatesToRun { get; set; }

        public TriggerMonthlyByDate()
        {
            DatesToRun = new List<int>();
        }

        internal override List<int> Dates
        {
            get { return DatesToRun; }
        }

        internal override RepeatType Kind
        {
            get { return RepeatType.MonthlyByDate; }
        }

        internal override int OldType
        {
            get { return 3; }
        }

        internal override bool RunsOn(DateTime day, DateTime start)
        {
            return DatesToRun.Contains(day.Day);
        }
    }
}
