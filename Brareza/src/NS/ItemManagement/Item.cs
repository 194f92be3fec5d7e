using System;
using System.Collections.Concurrent;

namespace Brareza.NS.ItemManagement
{
    public partial class Item
    {
        /// <summary>
        /// The loaded items that GetItem hands out again: cacheable items loaded without NoCache or Writeable.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, Item> CachedItems = new ConcurrentDictionary<Guid, Item>();

        /// <summary>
        /// Invalidates the cache entry for the item with this guid, so the next load reads it afresh.
        /// </summary>
        public static void InvalidateCachedItem(Guid itemGuid)
        {
            Item item;
            CachedItems.TryRemove(itemGuid, out item);
        }
    }
}
