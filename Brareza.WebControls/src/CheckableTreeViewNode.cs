namespace Brareza.WebControls
{
    /// <summary>
    /// This is the default implementation of the ICheckableTreeViewNode interface.
    /// In addition to the features available in the TreeView class (which
    /// this class inherits from), the CheckableTreeViewNode has a "Checked"
    /// property which you may read or set.
    /// </summary>
    public class CheckableTreeViewNode : TreeViewNode, ICheckableTreeViewNode, ITreeViewNode
    {
        /// <summary>
        /// New nodes start unchecked.
        /// </summary>
        private bool checkedBool = false;

        /// <summary>
        /// Indicates whether the checkbox for this node is checked (true) or unchecked (false).
        /// </summary>
        public bool Checked
        {
            set
            {
                this.checkedBool = value;
            }

            get
            {
                return this.checkedBool;
            }
        }
    }
}
