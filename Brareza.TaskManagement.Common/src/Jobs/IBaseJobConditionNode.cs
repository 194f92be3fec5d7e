namespace Brareza.TaskManagement.Common.Jobs
{
	public interface IBaseJobConditionNode : IBaseTaskJobNode
	{
		string GetDescription(JobConditionDescriptionType type, BaseJobRoot root);
	}
}
