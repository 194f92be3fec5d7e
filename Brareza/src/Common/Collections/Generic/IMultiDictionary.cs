using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// A dictionary that keeps a set of values under each key.
    /// </summary>
    public interface IMultiDictionary<TKey, TValue> : IDictionary<TKey, ISet<TValue>>
    {
        void Add(TKey key, TValue value);

        bool Remove(TKey key, TValue value);

        bool Contains(TKey key, TValue value);
    }
}
