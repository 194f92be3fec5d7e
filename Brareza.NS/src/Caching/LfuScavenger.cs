/*
 * Evicts the least-used cache entries once the cache reaches a high-water mark. After
 * construction, Init must bind the cache and turn the two percentages into item counts, and every
 * other public method throws until it has run. Add and Notify keep a use count per key in a
 * synchronized hashtable, while Remove and Clear drop those counts. Execute copies the counts into
 * a sorted list and removes keys from the cache in that order until the count falls below the
 * low-water mark.
 */
using System;
using System.Collections;
using Brareza.NS.Logging;

namespace Brareza.NS.Caching
{
	/// <summary>
	/// Summary description for LfuScavenger.
	/// </summary>
	[Obsolete("This class will be removed or made internal to the platform.")]
	public class LfuScavenger : IScavengingAlgorithm
	{
		private bool m_bInitialized = false;
		/// <summary>
		/// Maps each key to its use count. Only keys passed to Add are tracked, so Notify on an
		/// unknown key has no effect.
		/// </summary>
		private Hashtable m_itemUsedCount;
		private ObjectCache m_cache;
		private int m_minUtilizationPercentage;
		private int m_maxUtilizationPercentage;

		private int m_maxStorageUtilization;
		private int m_minStorageUtilization;

		/// <summary>
		/// Both percentages must lie in 0..100 and min may not exceed max; equal values are
		/// accepted.
		/// </summary>
		public LfuScavenger(int minUtilizationPercentage, int maxUtilizationPercentage)
		{
			m_itemUsedCount = Hashtable.Synchronized(new Hashtable());

			if(maxUtilizationPercentage < 0 || maxUtilizationPercentage > 100)
				throw new ArgumentOutOfRangeException("maxUtilizationPercentage", "The max utilization percentage must be between 0 and 100");
			if(minUtilizationPercentage < 0 || minUtilizationPercentage > 100)
				throw new ArgumentOutOfRangeException("minUtilizationPercentage", "The min utilization percentage must be between 0 and 100");
			if(maxUtilizationPercentage < minUtilizationPercentage)
				throw new ArgumentException("The maxUtilizationPercentage must be less than the minUtilizationPercentage");

			EventLog.ReportInfo(string.Format("Creating LfuScavenger min utilization:{0}% max utilization:{1}%", minUtilizationPercentage, maxUtilizationPercentage));

			m_minUtilizationPercentage = minUtilizationPercentage;
			m_maxUtilizationPercentage = maxUtilizationPercentage;
		}


		public void Init(ObjectCache cache)
		{
			if(cache == null)
				throw new ArgumentNullException("cache", "Cache must not be null.");

			EventLog.ReportInfo(string.Format("Initializing LfuScavenger for cache {0}", cache.Name));
			m_cache = cache;



			// Multiplying before dividing keeps integer precision. Capacity 1000 with 70% and 90%
			// gives 700 and 900, and capacity 50 with 33% gives 1650 / 100 = 16 rather than 0.
			m_maxStorageUtilization = m_cache.MaximumCapacity * m_maxUtilizationPercentage / 100;
			m_minStorageUtilization = m_cache.MaximumCapacity * m_minUtilizationPercentage / 100;
			m_bInitialized = true;
		}


		public void Notify(string key)
		{
			if(!m_bInitialized)
				throw new Exception("LfuScavenger not initialized");

			if(m_itemUsedCount.ContainsKey(key))
			{
				int useCount = (int)m_itemUsedCount[key];

				// No locking of the hash is done here because collisions are not a big deal - we don't
				// need to use every last data hit

				useCount++;
				
				m_itemUsedCount[key] = useCount;
			}
		}


		public void Execute()
		{
			if(!m_bInitialized)
				throw new Exception("LfuScavenger not initialized");

			int cacheCount = m_cache.Count;

			try
			{
				// Nothing happens below the high mark. With marks of 700 and 900, a cache of 900
				// items loses entries until Count drops below 700 or the candidates run out.
				if(cacheCount >= m_maxStorageUtilization)
				{
					EventLog.ReportInfo(string.Format("Executing LfuScavenger for cache {0}", m_cache.Name));

					// The list is a separate snapshot, so keys dropped from the counts during the
					// loop below do not disturb its order.
					SortedList sortByLfuList = GetLfuItemsListForScavenge();

					// If there was nothing in the item list to be removed, there is no point in looping.
					if(sortByLfuList == null || sortByLfuList.Count == 0)
					{
						EventLog.ReportWarning(string.Format("The cache utilization {1} is exceeded but there are no more cached items found by the LfuScavenger to remove from cache {0}.", m_cache.Name, m_maxUtilizationPercentage));
						return;
					}


					int itemIndex = 0;
					while(cacheCount >= m_minStorageUtilization)
					{
						string key = null;

						if(itemIndex < sortByLfuList.Count)
						{
							key = ((string)(sortByLfuList.GetByIndex(itemIndex)));
							itemIndex++;
						}


						// Candidates run out when the remaining items are NotRemovable or
						// untracked. The pass then ends with the cache still at or above the low
						// mark.
						if(key == null)
						{
							if(cacheCount < m_minStorageUtilization)
								break;
							// Here's the catch - not all items are removable from the cache.  Therefore,
							// do not loop around until we have found more items to scavenge.
							EventLog.ReportWarning(string.Format("The cache utilization {1} is exceeded but there are no more cached items found by the LfuScavenger to remove from cache {0}.", m_cache.Name, m_maxUtilizationPercentage));

							break;
						}

						m_cache.Remove(key, CachedItemRemoveCause.Scavenged);
						// Count is reread rather than decremented, so the loop follows the cache's
						// real size after each removal.
						cacheCount = m_cache.Count;
					}
				}
			}
			catch(Exception e)
			{
				EventLog.ReportException("Execute failed for LfuScavenger", e);
				throw;
			}
		}


		/// <summary>
		/// A new key starts at 0, so an item that is added and never read ranks below any item read
		/// once. Adding an existing key counts as one more use.
		/// </summary>
		public void Add(string key)
		{
			if(!m_bInitialized)
				throw new Exception("LfuScavenger not initialized");


			if(m_itemUsedCount.ContainsKey(key))
			{
				int useCount = (int)m_itemUsedCount[key];

				// No locking of the hash is done here because collisions are not a big deal - we don't
				// need to use every last data hit

				useCount++;
				m_itemUsedCount[key] = useCount;
			}
			else
				m_itemUsedCount[key] = 0;
		}


		public void Remove(string key)
		{
			if(!m_bInitialized)
				throw new Exception("LfuScavenger not initialized");
			
			// Unlike Execute, a failure here is only logged and not rethrown.
			try
			{
				if(m_itemUsedCount.ContainsKey(key))
				{
					m_itemUsedCount.Remove(key);
				}
			}
			catch(Exception e)
			{
				EventLog.ReportException("Failed to remove item from used count hashtable", e);
			}
		}

		public void Clear()
		{
			if(!m_bInitialized)
				throw new Exception("LfuScavenger not initialized");


			lock(m_itemUsedCount.SyncRoot)
			{
				m_itemUsedCount.Clear();
			}
		}



		private SortedList GetLfuItemsListForScavenge()
		{
			SortedList sortByLfuList = null;
			try
			{
				LfuDataComparer lfuComparer = new LfuDataComparer();
				sortByLfuList = new SortedList(lfuComparer);

				// Writes through the synchronized wrapper take this same lock, so holding it keeps
				// the table from changing during enumeration.
				lock(m_itemUsedCount.SyncRoot)
				{
					foreach (DictionaryEntry entry in m_itemUsedCount)
					{
						// Keys with no metadata in the cache are ranked as Normal priority.
						CachedItemPriority itemPriority = CachedItemPriority.Normal;
						string itemKey = entry.Key.ToString();
						int itemUsage = (int)entry.Value;
						CacheItemMetaData cacheItemMetaData = m_cache.GetCacheItemMetaData(itemKey);
						if(cacheItemMetaData != null)
						{
							itemPriority = cacheItemMetaData.Priority;
						}

						// NotRemovable items never enter the list, so Execute cannot evict them.
						if(itemPriority != CachedItemPriority.NotRemovable)
						{
							LfuData lfuData = new LfuData();
							lfuData.CountUsed = itemUsage;
							lfuData.Priority = itemPriority;
							sortByLfuList.Add(lfuData, itemKey);
						}
					}
				}
			}
			catch(Exception e)
			{
				EventLog.ReportException(string.Format("SortLfuItemsForScavenge failed for cache {0}", m_cache.Name), e);
				throw;
			}

			return sortByLfuList;
		}

		private class LfuDataComparer : IComparer
		{
			#region IComparer Members

			/// <summary>
			/// Orders entries by use count, then by priority value, so at equal counts Low is
			/// evicted before Normal and High. It never returns 0: equal entries compare as -1,
			/// which keeps SortedList.Add from rejecting them as duplicate keys.
			/// </summary>
			public int Compare(object x, object y)
			{
				LfuData xx = x as LfuData;
				LfuData yy = y as LfuData;

				if(xx != null && yy != null)
				{
					if(xx.CountUsed < yy.CountUsed)	// x < y?
						return -1;

					if(xx.CountUsed > yy.CountUsed)	// x > y?
						return 1;

					// identical counts - try priority
					int xPriority = (int)xx.Priority;
					int yPriority = (int)yy.Priority;

					if(xPriority <= yPriority)		// x <= y?
						return -1;

					return 1;
				}

				return -1;
			}

			#endregion
		}


		private class LfuData
		{
			public int CountUsed;
			public CachedItemPriority Priority;
		}

	}
}
