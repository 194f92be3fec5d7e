using System;


namespace Brareza.NS.Caching
{
	/// <summary>
	/// Delegate prototype for cache events
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public delegate void CachedItemGetHandler(Guid cacheId, string cacheName, string key, CachedItemGetStatus cacheEvent);
}
