namespace Brareza.TaskManagement.Common.Data
{
	public interface IBaseTaskExecutionInstanceV3 : IBaseTaskExecutionInstanceV2
	{
		bool? IsJob { get; }
	}
}
