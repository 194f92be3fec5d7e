namespace Brareza.TaskManagement.Common.Jobs
{
	public interface IBaseIfThenElseJobNode : IBaseJobNodeContainer
	{
		IBaseJobNodeContainer ThenGroup { get; set; }
		IBaseJobNodeContainer ElseGroup { get; set; }
		IBaseJobConditionNode Condition { get; set; }
	}
}
