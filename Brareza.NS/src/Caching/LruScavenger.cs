using System;
using System.Collections;

namespace Brareza.NS.Caching
{
	[Obsolete("This class will be removed or made internal to the platform.")]
	public class LruScavenger : IScavengingAlgorithm
	{
		private bool m_bInitialized = false;
		private Hashtable m_itemsLastUsed = null;
		private ObjectCache m_cache = null;
		int m_maxStorageUtilization = 0;
		int m_minStorageUtilization = 0;
		int m_maxUtilizationPercentage = 0;
		int m_minUtilizationPercentage = 0;

		/// <summary>
		/// Constructs an LruScavenger with the min and max utilization percentages provided.
		/// </summary>
		/// <param name="minUtilizationPercentage">The percentage to free storage to if the max utilization percentage is exceeded.</param>
		/// <param name="maxUtilizationPercentage">The percentage to exceed before executing the scavenge algorithm.</param>
		public LruScavenger(int minUtilizationPercentage, int maxUtilizationPercentage)
		{
            // Access times are kept in a synchronized table, because Add, Notify and Remove may
            // run on different threads.
            m_itemsLastUsed = Hashtable.Synchronized(new Hashtable());
			if (maxUtilizationPercentage < 0 || maxUtilizationPercentage > 100)
			{
				throw new ArgumentOutOfRangeException("maxUtilizationPercentage", "The max utilization percentage must be between 0 and 100");
			}
			if (minUtilizationPercentage < 0 || minUtilizationPercentage > 100)
			{
				throw new ArgumentOutOfRangeException("minUtilizationPercentage", "The min utilization percentage must be between 0 and 100");
			}
			// Both percentages must be in 0 to 100 with min no greater than max. Equal values are
			// allowed.
			if (maxUtilizationPercentage < minUtilizationPercentage)
			{
				throw new ArgumentException("The maxUtilizationPercentage must not be less than the minUtilizationPercentage");
			}
			m_minUtilizationPercentage = minUtilizationPercentage;
			m_maxUtilizationPercentage = maxUtilizationPercentage;

			Brareza.NS.Logging.EventLog.ReportInfo(String.Format("Creating LruScavenger min utilization:{0}% max utilization:{1}%", minUtilizationPercentage, maxUtilizationPercentage));
		}

		#region IScavengingAlgorithm Members

		/// <summary>
		/// Initializes the LrsScavenger
		/// </summary>
		/// <param name="cache">The cache the LruScavenger will be work on</param>
		public void Init(ObjectCache cache)
		{

			Brareza.NS.Logging.EventLog.ReportInfo(String.Format("Initializing LruScavenger for cache {0}", cache.Name));
			m_cache = cache;
			// Integer division rounds down. For example, a capacity of 250 with 90% gives 225, and
			// with 75% gives 187.
			m_maxStorageUtilization = m_cache.MaximumCapacity * m_maxUtilizationPercentage / 100;
			m_minStorageUtilization = m_cache.MaximumCapacity * m_minUtilizationPercentage / 100;
			m_bInitialized = true;
		}

		public void Notify(string key)
		{
			if (!m_bInitialized)
			{
				throw new Exception("LruScavenger not initialized");
			}
			else
			{
				// Only keys already registered through Add get their time updated. Other keys are
				// ignored.
				if (m_itemsLastUsed.ContainsKey(key))
				{
					m_itemsLastUsed[key] = System.DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Executes the LruScavenger algorithm
		/// </summary>
		public void Execute()
		{
			if (!m_bInitialized)
			{
				throw new Exception("LruScavenger not initialized");
			}
			else
			{
				//As key removed below, also consider the locks taken inside sorted key algos below
				//to keep the removed key syn'ed.

				int itemCount = m_cache.Count;
				try
				{
					// Scavenging starts once the count reaches the upper threshold, using >=. It
					// then removes items until the count falls below the lower threshold.
					if (itemCount >= m_maxStorageUtilization)
					{
						Brareza.NS.Logging.EventLog.ReportInfo(string.Format("Executing LruScavenger for cache {0}",m_cache.Name));
						SortedList sortedList = this.GetLruItemsListForScavenge();
						if (sortedList == null || sortedList.Count == 0)
						{
							Brareza.NS.Logging.EventLog.ReportWarning(String.Format("The cache utilization {1} is exceeded but there are no more cached items found by the LruScavenger to remove from cache {0}.", m_cache.Name, m_maxUtilizationPercentage));
						}
						else
						{
							int index=0;
							// Removal goes from the oldest access time upward and stops early,
							// with a warning, once the candidate list runs out. The count is
							// re-read from the cache after each removal.
							while (itemCount >= m_minStorageUtilization)
							{
								string key = null;
								if (index < sortedList.Count)
								{
									key = (string)sortedList.GetByIndex(index);
									index++;
								}
								if (key == null)
								{
									if (itemCount < m_minStorageUtilization)
									{
										break;
									}
									Brareza.NS.Logging.EventLog.ReportWarning(String.Format("The cache utilization {1} is exceeded but there are no more cached items found by the LruScavenger to remove from cache {0}.", m_cache.Name, m_maxUtilizationPercentage));
									break;
								}
								else
								{
									// Items are removed only through the cache. The scavenger's
									// own entries are dropped only if the cache calls Remove on
									// it.
									m_cache.Remove(key, CachedItemRemoveCause.Scavenged);
								}
								itemCount = m_cache.Count;
							}
						}
					}
				}
				catch (Exception ex)
				{
					Brareza.NS.Logging.EventLog.ReportException("Execute failed for LruScavenger", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Adds an item to the LruScavenger
		/// </summary>
		/// <param name="key">The key to the item being added</param>
		public void Add(string key)
		{
			if (!m_bInitialized)
			{
				throw new Exception("LruScavenger not initialized");
			}
			else
			{
				m_itemsLastUsed[key] = System.DateTime.Now;
			}
		}

		/// <summary>
		/// Removes an item from the LruScavenger
		/// </summary>
		/// <param name="key">The key of the item being removed</param>
		public void Remove(string key)
		{
			if (!m_bInitialized)
			{
				throw new Exception("LruScavenger not initialized");
			}
			else
			{
				try
				{
					if (m_itemsLastUsed.ContainsKey(key))
					{
						m_itemsLastUsed.Remove(key);
					}
				}
				catch (Exception ex)
				{
					// A failure here is logged and swallowed, so removing an item from the cache
					// does not fail because of this bookkeeping.
					Brareza.NS.Logging.EventLog.ReportException("Failed to remove item from last used hashtable", ex);
				}
			}
        }

        /// <summary>
        /// Clears all the items from the LruScavenger internal storage.
        /// </summary>
        public void Clear()
        {
            if (!m_bInitialized)
            {
                throw new Exception("LruScavenger not initialized");
            }
            else
            {
                lock (m_itemsLastUsed.SyncRoot)
                {
                    m_itemsLastUsed.Clear();
                }
            }
        }

		#endregion

		private SortedList GetLruItemsListForScavenge()
		{
			SortedList sortedList = null;
			try
			{
				LruDataComparer lruDataComparer = new LruDataComparer();
				sortedList = new System.Collections.SortedList(lruDataComparer);

				//Iterate for all the cached items for this scavenger
				CachedItemPriority cachedItemPriority;
				string cacheItemKey;
				DateTime lastUsed;

				// Holding the table's lock while the list is built stops Add, Notify and Remove
				// from changing it during the enumeration.
				lock (m_itemsLastUsed.SyncRoot)
				{
					foreach (DictionaryEntry de in m_itemsLastUsed)
					{
						cachedItemPriority = CachedItemPriority.Normal;
						cacheItemKey = de.Key.ToString();
						lastUsed = (DateTime) de.Value;

						//Get the CacheItemMetaData and if found then get the CachedItemPriority out of it
						CacheItemMetaData cacheItemMetaData = m_cache.GetCacheItemMetaData (cacheItemKey);
						if (cacheItemMetaData != null)
						{
							cachedItemPriority = cacheItemMetaData.Priority;
						}
						//NotRemovable are not the candidates for being scavenged
						if (cachedItemPriority != CachedItemPriority.NotRemovable)
						{
							LruData lruData = new LruData();
							lruData.LastUsed = lastUsed;
							lruData.Priority = cachedItemPriority;
							// SortedList.Add throws on a key that compares equal. Compare never
							// returns 0 for two non-null entries, so equal times and priorities
							// are still both accepted.
							sortedList.Add(lruData, cacheItemKey);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Brareza.NS.Logging.EventLog.ReportException
					(string.Format("SortLruItemsForScavenge failed for cache {0}",m_cache.Name), ex);
				throw;
			}
			return sortedList;
		}

		#region Private members

		#region LruDataComparer class declaration

		private class LruDataComparer : IComparer
		{
			#region IComparer Members

			/// <summary>
			/// Orders entries by oldest LastUsed first. On a tie, the lower priority value comes
			/// first and is removed earlier.
			/// </summary>
			public int Compare(object x, object y)
			{				
				LruData l1 = x as LruData;
				LruData l2 = y as LruData;
				if (l1 != null && l2 != null)
				{
					//First check the last used priority
					int lastUsedCompareResult = DateTime.Compare(l1.LastUsed, l2.LastUsed);
					//If older than the result is what we want
					if (lastUsedCompareResult < 0)
					{
						return -1;
					}
					//If newer than its reverse the order to put the l2 priority first
					else if (lastUsedCompareResult > 0)
					{
						return  1;
					}
					else //If the same time => Check the priority
					{
						//As we need to remove in the dependant order the items of all priorities, any important items (with reference )
						//are removed last even if they are accessed before most of the least important items.
						int l1Priority = (int) l1.Priority;
						int l2Priority = (int) l2.Priority;
						//l1 is more priority than l2 and hence comes after that
						if (l1Priority <= l2Priority)
						{
							return -1;
						}
						else //l1 is less priority and hence l2 is to be kept above l1 for removal
						{
							return 1;
						}
					}
				}

				// When either argument is not an LruData, -1 is returned, so such a comparison is
				// never treated as equal.
				return -1;

			}

			#endregion
		}

		#endregion

		#region LruData class declaration

		private class LruData
		{
			public DateTime LastUsed;
			public CachedItemPriority Priority;
		}

		#endregion

		#endregion
	}
}
