using System;

namespace Brareza.NS.TaskManagement
{
	// The state of one task the task manager runs.
	[Serializable]
	public class TaskState
	{
		internal TaskState(string taskId, string name)
		{
			TaskId = taskId;
			Name = name;
			State = AsyncTaskState.StartPending;
			StartTime = DateTime.UtcNow;
		}

		public string TaskId { get; private set; }

		public string Name { get; private set; }

		public AsyncTaskState State { get; internal set; }

		public byte PercentComplete { get; internal set; }

		public string ProgressDescription { get; internal set; }

		public DateTime StartTime { get; private set; }

		public DateTime EndTime { get; internal set; }

		// The exception that ended the task in the Error state.
		public Exception Exception { get; internal set; }
	}
}
