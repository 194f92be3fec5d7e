namespace Brareza.NS.Replication.Hierarchy
{
	public static class HierarchyHelper
	{
		/// <summary>
		/// True when this server has a parent or a child in a hierarchy.
		/// </summary>
		public static bool IsHierarchyMember
		{
			get { return NodeManager.GetNodes().Count > 0; }
		}
	}
}
