using System;

namespace Brareza.NS.Tree
{
	// Item details a builder attaches to a node (TreeNode.AdditionalDetails) when asked for them.
	public class ItemTreeNodeAdditionalDetails
	{
		public string ItemType { get; set; }

		public string Description { get; set; }

		public string ModifiedBy { get; set; }

		public DateTime ModifiedTime { get; set; }
	}
}
