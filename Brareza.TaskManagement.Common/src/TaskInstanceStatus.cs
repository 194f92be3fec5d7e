namespace Brareza.TaskManagement.Common
{
	/// <summary>
	/// Stored as int in InstanceStatus.
	/// </summary>
	public enum TaskInstanceStatus
	{
		NotStarted = 0,
		Pending,
		Queued,
		Running,
		StopRequested,
		Stopped,
		Completed,
		Failed,
		ReplicationRequested,
		Replicating,
		Replicated,
		WaitingForReplication,
		CompletedFailedReplicated,
		NotYetRun,
		Timedout,
		ClientCompleted,
		ServerCompleted,
		InstanceAgentCompletedJobTrue,
		InstanceAgentCompletedJobFalse
	}
}
