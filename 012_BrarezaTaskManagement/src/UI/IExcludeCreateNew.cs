namespace Brareza.TaskManagement.UI
{
	/// <summary>
	/// Marks a task type that is not offered for creating a new task.
	/// </summary>
	public interface IExcludeCreateNew
	{
	}
}
