using System;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// The types of front end views
	/// </summary>
	[Serializable(), Obsolete("6.0 reporting will be removed at some future date.")]
	public enum ViewType
	{
		/// <summary>
		/// Numeric values may be persisted, so keep them stable.
		/// </summary>
		Grid=0,
		Chart=1,
		Pivot=2,
		KeyValue=3
	}
}
