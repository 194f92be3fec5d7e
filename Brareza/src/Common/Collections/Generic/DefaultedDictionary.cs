using System;
using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    // A dictionary whose indexer answers default(TValue) for a missing key instead of throwing.
    [Serializable]
    public class DefaultedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        public DefaultedDictionary()
        {
        }

        public DefaultedDictionary(int capacity) : base(capacity)
        {
        }

        public new TValue this[TKey key]
        {
            get
            {
                TValue value;
                return TryGetValue(key, out value) ? value : default(TValue);
            }
            set { base[key] = value; }
        }
    }
}
