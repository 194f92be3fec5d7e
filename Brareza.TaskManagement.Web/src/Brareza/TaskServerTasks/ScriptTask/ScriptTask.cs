namespace Brareza.TaskServerTasks.ScriptTask
{
	/// <summary>
	/// The script task of the task server tasks; no part holds its task type, so only the
	/// credential flag that ManageTask reads stands here.
	/// </summary>
	public class ScriptTask
	{
		public bool TaskContainsInvalidCredentials { get; set; }
	}
}
