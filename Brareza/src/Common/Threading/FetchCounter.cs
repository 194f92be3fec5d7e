using System;
using System.Collections.Generic;

namespace Brareza.Common.Threading
{
    // Counts items of a long operation (Total seen, Applicable handled) and prints its progress:
    // e.g. "total=10, applicable=5 (50%), ela=00:00:02, eta=00:00:02, speed=2.5/s".
    public class FetchCounter : IDisposable
    {
        private readonly long _startTicks = DateTime.UtcNow.Ticks;
        private long _endTicks;

        public FetchCounter()
        {
            TotalName = "total";
            ApplicableName = "applicable";
        }

        public long Total { get; set; }

        public long Applicable { get; set; }

        public string TotalName { get; set; }

        public string ApplicableName { get; set; }

        public bool NoNames { get; set; }

        public bool ShowPCT { get; set; }

        public bool ShowELA { get; set; }

        public bool ShowETA { get; set; }

        public bool ShowSpeed { get; set; }

        public long UtcNowTicks
        {
            get { return _endTicks != 0 ? _endTicks : DateTime.UtcNow.Ticks; }
        }

        private TimeSpan Elapsed
        {
            get { return TimeSpan.FromTicks(UtcNowTicks - _startTicks); }
        }

        public void Next(long count)
        {
            Total += count;
            Applicable += count;
        }

        public void NextTotal(long count)
        {
            Total += count;
        }

        public void NextTotal(DateTime now)
        {
            Total++;
        }

        public void NextApplicable()
        {
            Applicable++;
        }

        public void NextApplicable(long count)
        {
            Applicable += count;
        }

        public void NextApplicable(DateTime now)
        {
            Applicable++;
        }

        public void Dispose()
        {
            if (_endTicks == 0)
                _endTicks = DateTime.UtcNow.Ticks;
        }

        public override string ToString()
        {
            List<string> parts = new List<string>();
            if (TotalName != null)
                parts.Add(Named(TotalName, Total.ToString()));
            if (ApplicableName != null)
                parts.Add(Named(ApplicableName, Applicable.ToString()));
            string text = string.Join(", ", parts);
            if (ShowPCT && Total > 0)
                text += " (" + (Applicable * 100 / Total) + "%)";
            TimeSpan elapsed = Elapsed;
            if (ShowELA)
                text += ", " + Named("ela", elapsed.ToString(@"hh\:mm\:ss"));
            if (ShowETA && Applicable > 0 && Total >= Applicable)
                text += ", " + Named("eta", TimeSpan.FromTicks(elapsed.Ticks / Applicable * (Total - Applicable)).ToString(@"hh\:mm\:ss"));
            if (ShowSpeed && elapsed.TotalSeconds > 0)
                text += ", " + Named("speed", (Applicable / elapsed.TotalSeconds).ToString("0.0") + "/s");
            return text;
        }

        private string Named(string name, string value)
        {
            return NoNames ? value : name + "=" + value;
        }
    }
}
