using System;

namespace Brareza.NS.Caching
{
	/// <summary>
	/// Summary description for CachedItemRemoveCause.
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public enum CachedItemRemoveCause
	{
		/// <summary>
		/// Item expired
		/// </summary>
		Expired=0,
		
		/// <summary>
		/// Explicit remove
		/// </summary>
		Removed,
		
		/// <summary>
		/// Scavenger removed
		/// </summary>
		Scavenged,

		/// <summary>
		/// Invalid
		/// </summary>
		Invalid
	}
}
