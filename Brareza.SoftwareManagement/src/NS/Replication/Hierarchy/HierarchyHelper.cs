namespace Brareza.NS.Replication.Hierarchy
{
	public static class HierarchyHelper
	{
		// True when this server has a parent or a child in a hierarchy.
		public static bool IsHierarchyMember
		{
			get { return NodeManager.GetNodes().Count > 0; }
		}
	}
}
