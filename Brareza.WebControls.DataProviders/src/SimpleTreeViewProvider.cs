/*
 * Tree-view provider over a flat list that the caller fills through Nodes. Both GetTreeNodes
 * overloads return that list object itself, whatever depth is asked for.
 */
using System.Collections.Generic;

namespace Brareza.WebControls.DataProviders {
    public class SimpleTreeViewProvider : ITreeViewProvider {
        public IList<ITreeViewNode> Nodes = new List<ITreeViewNode>();

        #region ITreeViewProvider Members
        public IList<ITreeViewNode> GetTreeNodes() {
            return this.Nodes;
        }

        public IList<ITreeViewNode> GetTreeNodes(int depth) {
            // Ignores depth and returns the same list object as the parameterless overload.
            return this.Nodes;
        }

        /// <summary>
        /// Searches only the top-level list, not nested child nodes, and returns the first node
        /// whose Id equals nodeId. The depth argument is ignored. When nothing matches it returns a
        /// new, empty TreeViewNode rather than null.
        /// </summary>
        public ITreeViewNode GetTreeNode(string nodeId, int depth) {
            foreach (ITreeViewNode node in Nodes) {
                if (node.Id == nodeId)
                    return node;
            }
            return new TreeViewNode();
        }

        public void MoveTreeNode(string nodeId, string targetId) {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public void RenameTreeNode(string nodeId, string newName) {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public string  CanRenameTreeNode(string nodeId, string newName) {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public string CanMoveTreeNode(string nodeId, string targetId) {
            throw new System.Exception("The method or operation is not implemented.");
        }

        #endregion
    }
}
