namespace Brareza.TaskManagement.Common
{
	/// <summary>
	/// Marks an exception after which a task instance request is not retried.
	/// </summary>
	public interface IFatalTaskManagementException
	{
	}
}
