namespace Brareza.TaskManagement.Common.Data
{
	public interface IBaseTaskExecutionInstanceV2 : IBaseTaskExecutionInstance
	{
		string Name { get; }
	}
}
