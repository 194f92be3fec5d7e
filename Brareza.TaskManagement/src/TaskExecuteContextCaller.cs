/*
 * Names what started a task execution: a schedule, the UI's run-now action, or unknown.
 */
namespace Brareza.TaskManagement
{
	public enum TaskExecuteContextCaller
	{
		Unknown = 0,
		TaskSchedule = 1,
		RunNowFromUI = 2,
	}
}
