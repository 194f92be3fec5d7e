using System.Collections.Generic;

namespace Brareza.WebControls
{
    public interface ITreeViewProvider : IProvider
    {
        /// <summary>
        /// This method should recursively obtain all nodes.  Because of this it could be expensive to call this method on a large tree.
        /// </summary>
        IList<ITreeViewNode> GetTreeNodes();

        /// <summary>
        /// Loads nodes down to the given depth, so large trees need not be loaded in full.
        /// </summary>
        IList<ITreeViewNode> GetTreeNodes(int depth);

        ITreeViewNode GetTreeNode(string nodeId, int depth);

        void MoveTreeNode(string nodeId, string targetId);

        void RenameTreeNode(string nodeId, string newName);

        /// <summary>
        /// Returns a string verdict for a rename, to check before RenameTreeNode.
        /// </summary>
        string CanRenameTreeNode(string nodeId, string newName);

        /// <summary>
        /// Returns a string verdict for a move, to check before MoveTreeNode.
        /// </summary>
        string CanMoveTreeNode(string nodeId, string targetId);
    }


}
