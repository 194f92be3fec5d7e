/*
 * Default is zero, so it matches default(ResourceViewType).
 */
namespace Brareza.NS.ResourceManagement.DataAccessLayer
{
	public enum ResourceViewType
	{
		Default = 0,
		Exact = 1,
		Hierarchy = 2,
		ManagedHierarchy = 3
	}
}
