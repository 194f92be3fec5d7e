using System;

namespace Brareza.NS.ItemManagement
{
    public partial class ItemHelper
    {
        // Forgets what replication keeps of the item (its replication hash), so its next replication sees it as changed.
        public static void InvalidateReplicationCache(Guid itemGuid)
        {
            Item.InvalidateCachedHashStrings(itemGuid);
        }
    }
}
