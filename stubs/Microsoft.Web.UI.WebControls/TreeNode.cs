// Stand-in for Microsoft.Web.UI.WebControls.TreeNode and TreeNodeCollection.
using System.Collections;

namespace Microsoft.Web.UI.WebControls
{
	public class TreeNode
	{
		private readonly TreeNodeCollection m_nodes = new TreeNodeCollection();

		public string ID { get; set; }
		public string Text { get; set; }
		public string ImageUrl { get; set; } = string.Empty;
		public string NavigateUrl { get; set; }
		public string NodeData { get; set; }
		public bool CheckBox { get; set; }
		public bool Checked { get; set; }

		public TreeNodeCollection Nodes
		{
			get { return m_nodes; }
		}
	}

	public class TreeNodeCollection : CollectionBase
	{
		public int Add(TreeNode node)
		{
			return List.Add(node);
		}

		public TreeNode this[int index]
		{
			get { return (TreeNode)List[index]; }
		}
	}
}
