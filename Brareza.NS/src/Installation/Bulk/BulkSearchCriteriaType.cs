/*
 * Kinds of search criteria for bulk installation; Unknown (0) is invalid and is also the default
 * value.
 */
namespace Brareza.NS.Installation.Bulk
{
	public enum BulkSearchCriteriaType
	{
		/// <summary>
		/// invalid
		/// </summary>
		Unknown				= 0,
		XPath				= 1,
		Value				= 2,
		Enum				= 3,
		Function			= 4,
		Reserved			= 5,
		XPathReplace		= 6,
		XPathLoop			= 7,
		AutoIncrement		= 8
	}
}
