namespace Brareza.Common.Scheduling
{
    /// <summary>
    /// the RepeatType determines what timing options you have when running a task
    /// </summary>
    public enum RepeatType
    {
        /// <summary>Once Only</summary>
        Once,
        /// <summary>Daily</summary>
        Daily,
        /// <summary>Weekly</summary>
        Weekly,
        /// <summary>Monthly by Week</summary>
        MonthlyByWeek,
        /// <summary>Yearly by Week</summary>
        YearlyByWeek,
        /// <summary>Monthly by Date</summary>
        MonthlyByDate,
        /// <summary>Yearly by Date</summary>
        YearlyByDate,
        /// <summary>At Logon(script run)</summary>
        Logon,
        /// <summary>At Startup(script run)</summary>
        Startup
    }


}
