namespace Brareza.TaskManagement.Common.Execution.Engine
{
	public interface ITsResourceMergeHandler
	{
		void OnMerge(ITsResourceMergeRequest req);
	}
}
