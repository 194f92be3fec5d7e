/*
 * Holds ItemTaskThread objects keyed by their ItemTaskGuid in a NullableDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Brareza.Common.Collections;
using Brareza.Common.Collections.Generic;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Subnets;
using Brareza.NS.ContextManagement;

namespace Brareza.NS.ItemTaskManagement
{
    [Obsolete("Will be removed after 8.0, as not used. QR @ 2015/10/21")]
	internal class ItemTaskThreadCollection:NullableDictionary<Guid,ItemTaskThread>
	{
		public ItemTaskThreadCollection()
		{
		}

		/// <summary>
		/// A later thread with the same guid overwrites an earlier one, and a null or empty input
		/// leaves the collection empty.
		/// </summary>
		public ItemTaskThreadCollection(ICollection<ItemTaskThread> items)
		{
			if (items != null && items.Count > 0)
			{
				foreach (ItemTaskThread t in items)
				{
					this[t.ItemTaskGuid] = t;
				}
			}
		}
	}

}
