using System;

namespace Brareza.NS.ItemManagement
{
    public partial class Item
    {
        /// <summary>
        /// Invalidates the cache entry for the item with this guid; the shown body does nothing.
        /// </summary>
        public static void InvalidateCachedItem(Guid itemGuid)
        {
        }
    }
}
