namespace Brareza.TaskManagement.Common.ClientTask.Interfaces.Tasks
{
	public interface IClientTaskBase
	{
	}
}
