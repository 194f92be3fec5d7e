namespace Brareza.NS.Tree
{
	/// <summary>
	/// Summary description for TreeWalkDelegate.
	/// </summary>
	public delegate void TreeWalkDelegate( TreeNode node, TreeNode parent, int depth );
}
