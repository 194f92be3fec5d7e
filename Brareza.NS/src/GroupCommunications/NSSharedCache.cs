using System;
using Brareza.Common.Caching;

namespace Brareza.NS.GroupCommunications
{
    public class NSSharedCache<TKey, TValue> : SharedCache<TKey, TValue>
    {
        public NSSharedCache(int maxSize, string name)
            : this(maxSize, name, false)
        {
        }

        // replicateValues asks for values (not only invalidations) to reach other servers; this
        // build has no server group, so every entry stays on this server.
        public NSSharedCache(int maxSize, string name, bool replicateValues)
            : base(maxSize, name)
        {
            ReplicateValues = replicateValues;
        }

        public bool ReplicateValues { get; private set; }
    }
}
