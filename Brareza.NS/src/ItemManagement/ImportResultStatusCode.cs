/*
 * Outcome codes of an item import, numbered 0 to 7; Success (0) is also the default value.
 */
namespace Brareza.NS.ItemManagement
{
	/// <exclude />
	public enum ImportResultStatusCode
	{
		Success = 0,
		SecurityOnlySuccess = 1,
		SkippedExists = 2,
		SkippedNotExists = 3,
		RelocationSkippedExists = 4,
		SecurityOnlySkippedNotExists = 5,
		UnmanagedResourceImportSkipped = 6,
		ImportedWithError = 7
	}
}
