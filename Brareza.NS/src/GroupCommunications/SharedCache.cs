using System;
using System.Collections.Generic;
using Brareza.Common.Caching;

namespace Brareza.NS.GroupCommunications
{
    // A Cache whose values may map secondary keys (ISecondaryKeyProvider), so that every entry
    // mapped under one secondary key can be invalidated at once. It holds this server's entries only.
    public class SharedCache<TKey, TValue> : Cache<TKey, TValue>, ICache<TKey, TValue>
    {
        private readonly Dictionary<Tuple<object, object>, HashSet<TKey>> _secondary = new Dictionary<Tuple<object, object>, HashSet<TKey>>();

        public SharedCache(int maxCacheSize = DefaultMaxCacheSize, string name = null)
            : base(maxCacheSize)
        {
            Name = name;
            UseDefaultHashComparison = true;
        }

        // Keys are always compared through EqualityComparer<TKey>.Default on this server.
        public bool UseDefaultHashComparison { get; set; }

        public void MapSecondaryKey(object secondaryKeyType, TKey key, object secondaryKey)
        {
            lock (InternalSyncObject)
            {
                Tuple<object, object> id = Tuple.Create(secondaryKeyType, secondaryKey);
                HashSet<TKey> keys;
                if (!_secondary.TryGetValue(id, out keys))
                    _secondary.Add(id, keys = new HashSet<TKey>());
                keys.Add(key);
            }
        }

        public void UnMapSecondaryKey(object secondaryKeyType, TKey key, object secondaryKey)
        {
            lock (InternalSyncObject)
            {
                Tuple<object, object> id = Tuple.Create(secondaryKeyType, secondaryKey);
                HashSet<TKey> keys;
                if (_secondary.TryGetValue(id, out keys) && keys.Remove(key) && keys.Count == 0)
                    _secondary.Remove(id);
            }
        }

        public void Invalidate(object secondaryKeyType, object secondaryKey)
        {
            lock (InternalSyncObject)
            {
                HashSet<TKey> keys;
                if (_secondary.TryGetValue(Tuple.Create(secondaryKeyType, secondaryKey), out keys))
                    InvalidateMultiple(new List<TKey>(keys));
            }
        }

        protected override void OnAdd(TKey key, TValue value)
        {
            ISecondaryKeyProvider<TKey, TValue> provider = value as ISecondaryKeyProvider<TKey, TValue>;
            if (provider != null)
                provider.MapSecondaryKeys(this, key);
        }

        protected override void OnExpire(TKey key, TValue value)
        {
            ISecondaryKeyProvider<TKey, TValue> provider = value as ISecondaryKeyProvider<TKey, TValue>;
            if (provider != null)
                provider.UnMapSecondaryKeys(this, key);
        }
    }
}
