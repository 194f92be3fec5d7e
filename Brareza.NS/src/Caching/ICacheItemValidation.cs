/*
 * Declares a validation contract bound to one cache by Guid, which tracks added entries and
 * answers whether a key's data is still valid.
 */
using System.Collections.Specialized;

namespace Brareza.NS.Caching
{
	/// <summary>
	/// Summary description for ICacheItemValidation.
	/// </summary>
	[System.Obsolete("This will be removed or made internal to the platform.")]
	public interface ICacheItemValidation
	{
		void Init(System.Guid cacheGuid);
		bool IsValid(string key, object data);
		void Add(string key, object data);
		void Invalidate(string key);
		/// <summary>
		/// Invalidates several keys at once from a StringCollection.
		/// </summary>
		void Invalidate(StringCollection keys);
		void InvalidateAll();
	}
}
