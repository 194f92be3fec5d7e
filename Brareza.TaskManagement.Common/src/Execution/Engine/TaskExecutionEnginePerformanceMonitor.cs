using System.Threading;

namespace Brareza.TaskManagement.Common.Execution.Engine
{
	/// <summary>
	/// Running totals of the engine's work, kept for a debugger or dump: requests handled and their time, tasks put to sleep, tasks
	/// completed and how many of them failed.
	/// </summary>
	internal class TaskExecutionEnginePerformanceMonitor
	{
		private long _workItems;
		private long _workItemTicks;
		private long _sleeps;
		private long _completed;
		private long _failed;

		internal void OnWorkitemComplete(TaskInstanceOperation operation, long ticks)
		{
			Interlocked.Increment(ref _workItems);
			Interlocked.Add(ref _workItemTicks, ticks);
		}

		internal void OnTaskSleep()
		{
			Interlocked.Increment(ref _sleeps);
		}

		internal void OnTaskComplete(ExecutionResult result)
		{
			Interlocked.Increment(ref _completed);
			if (result != null && !result.Success)
			{
				Interlocked.Increment(ref _failed);
			}
		}
	}
}
