using System;

namespace Brareza.Common.Scheduling
{
    public abstract class TriggerByTime : Trigger
    {
        public TimeSpan RunTime { get; set; }

        public TimeSpan Duration { get; set; }

        public TimeSpan Repetition { get; set; }
    }
}
