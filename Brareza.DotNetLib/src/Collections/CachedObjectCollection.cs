/*
 * Holds cached entries by item key, counts those whose object is still reachable, and frees memory
 * in two passes: CleanupObjectsUnusedBeforeTime drops the strong reference of non-permanent
 * entries not used since a cutoff, and CleanupDeadObjects later removes non-permanent entries that
 * are no longer alive.
 */
using System;
using System.Collections.Generic;

namespace Brareza.DotNetLib.Collections
{
	[Serializable]
	public class CachedObjectCollection<TKey, TValue> : Dictionary<TKey, CachedObject<TKey, TValue>>
		where TValue : class
	{
		public int AliveObjectCount
		{
			get
			{
				int count = 0;
				foreach (CachedObject<TKey, TValue> cacheObj in Values)
				{
					if (cacheObj.Alive)
						count++;
				}
				return count;
			}
		}

		public void CleanupDeadObjects()
		{
			List<TKey> deadKeys = new List<TKey>();
			
			foreach (TKey key in Keys)
			{
				CachedObject<TKey, TValue> obj = this[key];
				if (!obj.Permanent && !obj.Alive)
				{
					deadKeys.Add(key);
				}
			}

			// Removal waits until the key scan ends, since changing a Dictionary while enumerating
			// it can invalidate the enumerator.
			foreach (TKey deadKey in deadKeys)
			{
				Remove(deadKey);
			}
		}

		public void CleanupObjectsUnusedBeforeTime(DateTime minTime)
		{
			foreach (CachedObject<TKey, TValue> obj in Values)
			{
				if (!obj.Permanent &&
					obj.LastAccessTime < minTime)
				{
					obj.CleanupObject();
				}
			}
		}
	}
}
