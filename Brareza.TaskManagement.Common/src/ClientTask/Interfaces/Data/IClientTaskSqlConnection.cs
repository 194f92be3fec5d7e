namespace Brareza.TaskManagement.Common.ClientTask.Interfaces.Data
{
	public interface IClientTaskSqlConnection
	{
	}
}
