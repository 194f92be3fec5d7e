// Stands in for the task server tasks library's script task: the flag its editor page reads.
namespace Brareza.TaskServerTasks.ScriptTask
{
	public class ScriptTask
	{
		// True when a credential the script runs under can no longer be used.
		public bool TaskContainsInvalidCredentials { get; set; }
	}
}
