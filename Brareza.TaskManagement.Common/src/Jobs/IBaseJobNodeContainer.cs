namespace Brareza.TaskManagement.Common.Jobs
{
	public interface IBaseJobNodeContainer : IBaseJobNode
	{
		IBaseJobNode this[int index] { get; set; }
		bool SupportsAdd { get; }
		bool SupportsInsert { get; }
		bool SupportsRemove { get; }
		int NodeCount { get; }
		void AddNode(IBaseJobNode node);
		void InsertNode(int index, IBaseJobNode node);
		void DropNode(IBaseJobNode node);
		void RemoveNode(JobNodeGuid nodeGuid);
		int GetNodeIndex(JobNodeGuid nodeID);
		int FindFirstInsertPoint(out IBaseJobNodeContainer parent);
		int FindLastInTree(out IBaseJobNodeContainer parent);
		int FindLastInsertPositionInTree(out IBaseJobNodeContainer parent);
	}
}
