namespace Brareza.TaskManagement.UI
{
	// Marks a task type that is not offered for creating a new task.
	public interface IExcludeCreateNew
	{
	}
}
