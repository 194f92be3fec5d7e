/*
 * Any is zero, so it is the default for an unassigned value.
 */
namespace Brareza.NS.ResourceManagement.DataAccessLayer
{
	public enum KeyLookupMode
	{
		Any = 0,
		Derived = 1,
		Exact = 2,
		Bulk = 3
	}
}
