using System;

namespace Brareza.NS.Installation.Bulk
{
	/// <summary>
	/// Flags for the add command
	/// </summary>
	[Flags]
	public enum BulkSearchCriteriaFlags
	{
		/// <summary>
		/// No options for the add command
		/// </summary>
		None = 0
	}
}
