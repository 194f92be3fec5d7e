/*
 * Schedule recurrence kinds numbered 0 to 6, with Uninitialized set to -1.
 */
namespace Brareza.TaskManagement.UI
{

    public enum ScheduleType
    {
        Uninitialized = -1,
        Once = 0,
        Daily = 1,
        Weekly = 2,
        MonthlyByDate = 3,
        MonthlyByWeek = 4,
        YearlyByDate = 5,
        YearlyByWeek = 6
    }
}
