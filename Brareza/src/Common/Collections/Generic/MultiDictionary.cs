using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// A dictionary that keeps a set of values under each key; a key goes when its last value goes.
    /// </summary>
    [Serializable]
    public class MultiDictionary<TKey, TValue> : Dictionary<TKey, ISet<TValue>>, IMultiDictionary<TKey, TValue>
    {
        public MultiDictionary()
        {
        }

        public MultiDictionary(int capacity)
            : base(capacity)
        {
        }

        protected MultiDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public void Add(TKey key, TValue value)
        {
            ISet<TValue> values;
            if (!TryGetValue(key, out values))
            {
                values = new Set<TValue>();
                base[key] = values;
            }
            values.Add(value);
        }

        public bool Remove(TKey key, TValue value)
        {
            ISet<TValue> values;
            if (!TryGetValue(key, out values) || !values.Remove(value))
            {
                return false;
            }
            if (values.Count == 0)
            {
                Remove(key);
            }
            return true;
        }

        public bool Contains(TKey key, TValue value)
        {
            ISet<TValue> values;
            return TryGetValue(key, out values) && values.Contains(value);
        }
    }
}
