using System;
using System.Collections.Generic;

namespace Brareza.DotNetLib.Collections
{
    /// <summary>
    /// A thread-safe cache of objects keyed by type and guid. Cleanup drops entries not used for a while.
    /// </summary>
    public class SafeObjectCache
    {
        private sealed class Entry
        {
            public object Value;
            public DateTime? Expires;
            public bool Pinned;
            public DateTime LastUsedUtc;
        }

        private readonly Dictionary<KeyValuePair<Type, Guid>, Entry> _entries = new Dictionary<KeyValuePair<Type, Guid>, Entry>();

        public bool ContainsObject(Type type, Guid key)
        {
            lock (_entries)
            {
                Entry entry;
                return _entries.TryGetValue(Key(type, key), out entry) && !IsExpired(entry);
            }
        }

        /// <summary>
        /// The cached object, or the one the loader returns for contextData (cached when not null).
        /// </summary>
        public object GetObject(Type type, Guid key, BrarezaGetObjectDelegate loader, object contextData)
        {
            lock (_entries)
            {
                Entry entry;
                if (_entries.TryGetValue(Key(type, key), out entry) && !IsExpired(entry))
                {
                    entry.LastUsedUtc = DateTime.UtcNow;
                    return entry.Value;
                }
            }
            object value = loader(contextData);
            if (value != null)
            {
                AddObject(type, key, value, null, false);
            }
            return value;
        }

        /// <summary>
        /// Caches the object until expires (local time; null for no limit); a pinned one is kept by Cleanup.
        /// </summary>
        public void AddObject(Type type, Guid key, object value, DateTime? expires, bool pinned)
        {
            lock (_entries)
            {
                _entries[Key(type, key)] = new Entry { Value = value, Expires = expires, Pinned = pinned, LastUsedUtc = DateTime.UtcNow };
            }
        }

        public void RemoveObject(Type type, Guid key)
        {
            lock (_entries)
            {
                _entries.Remove(Key(type, key));
            }
        }

        /// <summary>
        /// Drops the expired entries and those not pinned that were not used in the last idleSeconds.
        /// </summary>
        public void Cleanup(int idleSeconds)
        {
            DateTime oldest = DateTime.UtcNow.AddSeconds(-idleSeconds);
            lock (_entries)
            {
                List<KeyValuePair<Type, Guid>> stale = new List<KeyValuePair<Type, Guid>>();
                foreach (KeyValuePair<KeyValuePair<Type, Guid>, Entry> entry in _entries)
                {
                    if (IsExpired(entry.Value) || (!entry.Value.Pinned && entry.Value.LastUsedUtc < oldest))
                    {
                        stale.Add(entry.Key);
                    }
                }
                foreach (KeyValuePair<Type, Guid> key in stale)
                {
                    _entries.Remove(key);
                }
            }
        }

        private static KeyValuePair<Type, Guid> Key(Type type, Guid key)
        {
            return new KeyValuePair<Type, Guid>(type, key);
        }

        private static bool IsExpired(Entry entry)
        {
            return entry.Expires.HasValue && DateTime.Now >= entry.Expires.Value;
        }
    }
}
