using System;
using System.Collections.Generic;

namespace Brareza.Common.Scheduling
{
    public class TriggerYearlyByDate : TriggerMonthlyByDate
    {
        public List<Month> MonthsToRun { get; set; }

        public TriggerYearlyByDate()
        {
            MonthsToRun = new List<Month>();
        }

        internal override List<Month> Months
        {
            get { return MonthsToRun; }
        }

        internal override RepeatType Kind
        {
            get { return RepeatType.YearlyByDate; }
        }

        internal override bool RunsOn(DateTime day, DateTime start)
        {
            return MonthsToRun.Contains((Month)day.Month) && base.RunsOn(day, start);
        }
    }
}
