using System;

namespace Brareza.NS.Installation.Bulk
{
	/// <summary>
	/// Flags that detail modifications during data extraction.
	/// </summary>
	[Flags]
	public enum MappedBulkDataTableColumnFlags
	{
		/// <summary>
		/// No processing options
		/// </summary>
		None = 0,

		/// <summary>
		/// Convert db data to lowercase
		/// </summary>
		Lowercase = 1,

		/// <summary>
		/// Convert db data to uppercase
		/// </summary>
		Uppercase = 2
	}
}
