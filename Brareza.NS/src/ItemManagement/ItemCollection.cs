using System;
using System.Collections.Generic;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Items in load order, reachable by position or by item guid.
	/// </summary>
	[Serializable]
	public class ItemCollection : List<IItem>
	{
		public ItemCollection()
		{
		}

		public ItemCollection(int capacity)
			: base(capacity)
		{
		}

		public ItemCollection(IEnumerable<IItem> items)
			: base(items)
		{
		}

		public IItem this[Guid itemGuid]
		{
			get { return Find(item => item != null && item.Guid == itemGuid); }
		}

		public int GetLength()
		{
			return Count;
		}

		public bool Contains(Guid itemGuid)
		{
			return this[itemGuid] != null;
		}
	}
}
