using System;
using System.Collections.Generic;

namespace Brareza.DotNetLib.Collections
{
	[Serializable]
	public class ObjectCache<TGroupKey, TItemKey, TValue> : Dictionary<TGroupKey, CachedObjectCollection<TItemKey, TValue>>
		where TValue : class
	{
		public ObjectCache()
		{
		}

		protected ObjectCache(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{

		}

		public void Add(TItemKey objectKey, TGroupKey groupKey, TValue obj, CachedObjectRecoveryDelegate<TItemKey, TValue> recoveryDelegate, bool bPermanent)
		{
			if (!ContainsKey(groupKey))
			{
				this[groupKey] = new CachedObjectCollection<TItemKey, TValue>();
			}
			// An existing entry under the same keys is replaced.
			this[groupKey][objectKey] = new CachedObject<TItemKey, TValue>(obj, recoveryDelegate, bPermanent);
		}

		public TValue GetObject(TGroupKey groupKey, TItemKey itemKey)
		{
			if (!ContainsKey(groupKey))
			{
				// A missing group or item returns null and does not build anything.
				TValue retVal = default(TValue);

				return retVal;
			}

			CachedObjectCollection<TItemKey, TValue> col = this[groupKey];
			if (col.ContainsKey(itemKey))
			{
				// Mark as being used and get a tracked reference
				return col[itemKey].GetObjectReference(itemKey);
			}
			else
			{
				return default(TValue);

			}
		}

		/// <summary>
		/// Removes an object from the cache, so that next time it is requested it will be created
		/// </summary>
		/// <param name="groupKey"></param>
		/// <param name="itemKey"></param>
		/// <returns> true if the object was removed, false if it was not there</returns>
		public bool Remove(TGroupKey groupKey, TItemKey itemKey)
		{
			if (ContainsKey(groupKey))
			{
				CachedObjectCollection<TItemKey, TValue> col = this[groupKey];
				if (col.ContainsKey(itemKey))
				{
					col.Remove(itemKey);
					return true;
				}
			}

			return false;
		}

		public bool Contains(TGroupKey groupKey, TItemKey itemKey)
		{
			return ContainsKey(groupKey) && this[groupKey].ContainsKey(itemKey);
		}

		#region MemoryManagement

		public int AliveObjectCount
		{
			get
			{
				int count = 0;
				foreach (TGroupKey groupKey in Keys)
				{
					count += this[groupKey].AliveObjectCount;
				}

				return count;
			}
		}

		public void CleanupDeadObjects()
		{
			List<TGroupKey> deadGroups = new List<TGroupKey>();

			CachedObjectCollection<TItemKey, TValue> group;

			// Empty groups are noted here and removed after the loop, because the dictionary
			// cannot change while it is enumerated.
			foreach (TGroupKey groupKey in Keys)
			{
				group = this[groupKey];
				// Remove dead objects
				group.CleanupDeadObjects();
				// If the group is empty remove it
				if (0 == group.Count)
					deadGroups.Add(groupKey);
			}
			foreach (TGroupKey deadGroup in deadGroups)
				Remove(deadGroup);
		}

		public void CleanupObjectsUnusedBeforeTime(DateTime minTime)
		{
			foreach (CachedObjectCollection<TItemKey, TValue> objects in Values)
			{
				objects.CleanupObjectsUnusedBeforeTime(minTime);
			}
		}

		#endregion
	}

	/// <summary>
	/// Objects are grouped by their Type and keyed by Guid within each group.
	/// </summary>
	public class GuidObjectCache : ObjectCache<Type, Guid, object>
	{ }
}
