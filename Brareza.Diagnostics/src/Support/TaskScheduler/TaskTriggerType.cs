namespace Brareza.Diagnostics.Support.TaskScheduler
{
	/// <summary>
	/// TASK_TRIGGER_TYPE of the Task Scheduler; the values are the native ones.
	/// </summary>
	internal enum TaskTriggerType
	{
		TIME_TRIGGER_ONCE = 0,
		TIME_TRIGGER_DAILY = 1,
		TIME_TRIGGER_WEEKLY = 2,
		TIME_TRIGGER_MONTHLYDATE = 3,
		TIME_TRIGGER_MONTHLYDOW = 4,
		EVENT_TRIGGER_ON_IDLE = 5,
		EVENT_TRIGGER_AT_SYSTEMSTART = 6,
		EVENT_TRIGGER_AT_LOGON = 7
	}
}
