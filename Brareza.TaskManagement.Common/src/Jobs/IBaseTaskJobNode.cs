namespace Brareza.TaskManagement.Common.Jobs
{
	public interface IBaseTaskJobNode : IBaseJobNode
	{
		TaskVersionGuid TaskVersionGuid { get; set; }
		bool UseAvailableOutput { get; }
	}
}
