/*
 * Declares a server cache split into sub-caches keyed by string, each holding data entries with
 * sliding expiration. Remove and Contains act on a whole sub-cache or on one entry.
 */
using System;

namespace Brareza.NS.Utilities
{
	public interface IServerCache
	{
		void Add(string subCacheKey, string dataKey, object dataValue, 
			TimeSpan slidingExpiration);
		void Add(string subCacheKey, string dataKey, object dataValue, 
			TimeSpan slidingExpiration, int subCacheItemLimit);
		bool Remove(string subCacheKey);
		bool Remove(string cacheKey, string key);
		object RetrieveData(string subCacheKey, string dataKey);
		bool Contains(string subCacheKey);
		bool Contains(string subCacheKey, string dataKey);

		int Touch(string subCacheKey);
	}
}
