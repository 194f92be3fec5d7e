namespace Brareza.NS.Caching
{
	/// <summary>
	/// Summary description for CachedItemRemovedHandler.
	/// </summary>
	[System.Obsolete("This will be removed or made internal to the platform.")]
	public delegate void CachedItemRemovedHandler(System.Guid cacheId, string cacheName, string key, CachedItemRemoveCause removeCause);
}
