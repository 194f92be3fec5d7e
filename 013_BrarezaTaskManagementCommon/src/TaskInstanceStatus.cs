namespace Brareza.TaskManagement.Common
{
	/// <summary>
	/// Stored as int in InstanceStatus. The Completed*/Successful names of other generations stand for the same values.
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
		CompletedSuccess = Completed,
		CompletedFailed = Failed,
		CompletedSuccessReplicated = Replicated,
		CompletedFailedReplicated = WaitingForReplication + 1,
		Successful = Completed,
		Succeeded = Completed,
		NotYetRun = CompletedFailedReplicated + 1,
		Timedout,
		ClientCompleted,
		ServerCompleted,
		InstanceAgentCompletedJobTrue,
		InstanceAgentCompletedJobFalse
	}
}
