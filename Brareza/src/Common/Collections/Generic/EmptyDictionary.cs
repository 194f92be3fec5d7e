using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    // One shared read-only empty dictionary per key and value type.
    public static class EmptyDictionary<TKey, TValue>
    {
        public static readonly IDictionary<TKey, TValue> Instance = new ReadOnlyDictionary<TKey, TValue>(new Dictionary<TKey, TValue>());
    }
}
