using System;

namespace Brareza.NS.Caching
{
	/// <summary>
	/// Summary description for CachedItemGetStatus.
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public enum CachedItemGetStatus
	{
		/// <summary>
		/// Cached item found
		/// </summary>
		Hit=0,
		
		/// <summary>
		/// Cached item not found
		/// </summary>
		Miss,
		
		/// <summary>
		/// Cached item expired
		/// </summary>
		Expired,
		
		/// <summary>
		/// Cached item is invalid
		/// </summary>
		Invalid
	}
}
