using System;
using System.Collections;
using Brareza.NS.Logging;


namespace Brareza.NS.Caching
{
	/// <summary>
	/// This class should implements ICacheStorage to store cached data into memory.
	/// </summary>
	[Obsolete("This will be removed or made internal to the platform.")]
	public class MemoryCacheStorage : ICacheStorage, IEnumerable
	{
		private Hashtable m_cacheStorage;
		private int m_nMaxCacheItems;

		public MemoryCacheStorage()
		{
			// The synchronized wrapper makes single calls thread-safe. Check-then-act sequences in
			// Add and Remove are not atomic.
			m_cacheStorage = Hashtable.Synchronized(new Hashtable());
		}

		/// <summary>
		/// Init function to initialize the memory storage.
		/// Called after the storage is created to initialize it.
		/// </summary>
		public void Init(int maxCacheItems)
		{
			// Until Init is called the limit is 0, and Add never stores a new key.
			m_nMaxCacheItems = maxCacheItems;
		}


		/// <summary>
		/// Adds the data blob for the given key into cache storage.
		/// </summary>
		public void Add(string key, object data)
		{
			CacheItem storedCacheItem = null;

			if(m_cacheStorage.ContainsKey(key))
			{
				storedCacheItem = (CacheItem) m_cacheStorage[key];
			}
			else if (m_cacheStorage.Count < m_nMaxCacheItems)
			{
				storedCacheItem = new CacheItem();
				m_cacheStorage[key] = storedCacheItem;
			}
			
			if(storedCacheItem != null)
			{
				storedCacheItem.Key = key;
				storedCacheItem.Data = data;
			}
		}

		/// <summary>
		/// Removes the data blob for the given key into cache storage.
		/// </summary>
		public void Remove(string key)
		{
			if(m_cacheStorage.ContainsKey(key))
			{
				m_cacheStorage.Remove(key);
			}
		}


		/// <summary>
		/// Clears the data blobs from cache storage.
		/// </summary>
		public void Clear()
		{
			lock(m_cacheStorage.SyncRoot)
			{
				m_cacheStorage.Clear();
			}
		}

		/// <summary>
		/// Returns the data blob for the given key from cache storage.
		/// </summary>
		public CacheItem Get(string key)
		{
			return (CacheItem)(m_cacheStorage[key]);
		}

		/// <summary>
		/// Returns the number of items actually in the storage 
		/// </summary>
		public int Count
		{
			get
			{
				return m_cacheStorage.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether an item with the specified key is in the storage.
		/// </summary>
		public bool Contains(string key)
		{
			return m_cacheStorage.ContainsKey(key);
		}


		public object SyncRoot
		{
			get
			{
				return m_cacheStorage.SyncRoot;
			}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return new MemoryCacheEnumerator(this);
		}

		/// <summary>
		/// Inner class for cache enumeration
		/// </summary>
		public class MemoryCacheEnumerator : IEnumerator
		{
			IEnumerator m_enumerator;
			public MemoryCacheEnumerator(MemoryCacheStorage cacheStorage)
			{
				// This enumerates the live hashtable. Changing the storage while enumerating makes
				// MoveNext throw.
				m_enumerator = cacheStorage.m_cacheStorage.GetEnumerator();
			}

			public object Current
			{
				get
				{
					// Only the CacheItem values are yielded, not the keys.
					return ((DictionaryEntry)m_enumerator.Current).Value;
				}
			}

			public bool MoveNext()
			{
				return m_enumerator.MoveNext();
			}

			public void Reset()
			{
				m_enumerator.Reset();
			}
		}
		#endregion
	}
}
