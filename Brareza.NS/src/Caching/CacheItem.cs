using System;

namespace Brareza.NS.Caching
{
	/// <summary>
	/// An item in the cache's primary data store
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public class CacheItem
	{
		object m_data;
		/// <summary>
		/// The key starts empty, and MemoryCacheStorage.Add sets it to the storage key.
		/// </summary>
		string m_key = string.Empty;

		public CacheItem()
		{
		}

		public string Key
		{
			get
			{
				return m_key;
			}
			set
			{
				m_key = value;
			}
		}

		public object Data
		{
			get
			{
				return m_data;
			}
			set
			{
				m_data = value;
			}
		}
	}
}
