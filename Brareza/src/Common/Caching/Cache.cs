using System;
using System.Collections.Generic;

namespace Brareza.Common.Caching
{
    // A thread-safe key/value cache holding at most MaxSize entries: when full the least recently
    // used entry leaves. An entry also leaves once AbsoluteExpiryInterval has passed since it was
    // added, or SlidingWindowInterval since it was last read (a zero or negative interval never
    // expires). Flooded is raised when an entry has to leave for room within FloodDetectionInterval
    // of being added, i.e. the cache is too small for its load.
    public class Cache<TKey, TValue>
    {
        public const int DefaultMaxCacheSize = 1000;

        private readonly object _syncObject = new object();
        private readonly Dictionary<TKey, LinkedListNode<Entry>> _map;
        private readonly LinkedList<Entry> _lru = new LinkedList<Entry>();
        private int _maxSize;
        private DateTime _lastFloodUtc = DateTime.MinValue;

        public Cache(int maxCacheSize = DefaultMaxCacheSize, int concurrencyLevel = 1)
        {
            // One lock serves every concurrency level.
            _maxSize = Math.Max(1, maxCacheSize);
            _map = new Dictionary<TKey, LinkedListNode<Entry>>();
        }

        public event EventHandler Flooded;

        public string Name { get; set; }

        public TimeSpan AbsoluteExpiryInterval { get; set; }

        public TimeSpan SlidingWindowInterval { get; set; }

        public TimeSpan FloodDetectionInterval { get; set; }

        public object InternalSyncObject
        {
            get { return _syncObject; }
        }

        public int MaxSize
        {
            get { return _maxSize; }
            set
            {
                lock (_syncObject)
                {
                    _maxSize = Math.Max(1, value);
                    while (_map.Count > _maxSize)
                        Evict();
                }
            }
        }

        public int Count
        {
            get { lock (_syncObject) return _map.Count; }
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                if (!TryGetValue(key, out value))
                    throw new KeyNotFoundException("Not in cache " + Name + ": " + key);
                return value;
            }
            set { Add(key, value); }
        }

        public bool ContainsKey(TKey key)
        {
            TValue value;
            return TryGetValue(key, out value);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_syncObject)
            {
                LinkedListNode<Entry> node;
                if (_map.TryGetValue(key, out node))
                {
                    DateTime now = DateTime.UtcNow;
                    if (!IsExpired(node.Value, now))
                    {
                        node.Value.LastAccessUtc = now;
                        _lru.Remove(node);
                        _lru.AddFirst(node);
                        value = node.Value.Value;
                        return true;
                    }
                    RemoveNode(node);
                }
                value = default(TValue);
                return false;
            }
        }

        // Replaces an entry with the same key.
        public void Add(TKey key, TValue value)
        {
            bool flooded = false;
            lock (_syncObject)
            {
                LinkedListNode<Entry> node;
                if (_map.TryGetValue(key, out node))
                    RemoveNode(node);
                while (_map.Count >= _maxSize)
                    flooded |= Evict();
                DateTime now = DateTime.UtcNow;
                node = _lru.AddFirst(new Entry { Key = key, Value = value, AddedUtc = now, LastAccessUtc = now });
                _map.Add(key, node);
                OnAdd(key, value);
                if (flooded)
                {
                    // Raised at most once a minute.
                    flooded = now - _lastFloodUtc >= TimeSpan.FromMinutes(1);
                    if (flooded)
                        _lastFloodUtc = now;
                }
            }
            EventHandler handler = Flooded;
            if (flooded && handler != null)
                handler(this, EventArgs.Empty);
        }

        public bool Remove(TKey key)
        {
            lock (_syncObject)
            {
                LinkedListNode<Entry> node;
                if (!_map.TryGetValue(key, out node))
                    return false;
                RemoveNode(node);
                return true;
            }
        }

        public bool Invalidate(TKey key)
        {
            return Remove(key);
        }

        public void InvalidateMultiple(IEnumerable<TKey> keys)
        {
            lock (_syncObject)
            {
                foreach (TKey key in keys)
                    Remove(key);
            }
        }

        public void Clear()
        {
            lock (_syncObject)
            {
                while (_lru.Last != null)
                    RemoveNode(_lru.Last);
            }
        }

        protected virtual void OnAdd(TKey key, TValue value)
        {
        }

        // Called for every entry that leaves the cache (expired, evicted, removed or cleared).
        protected virtual void OnExpire(TKey key, TValue value)
        {
        }

        private bool IsExpired(Entry entry, DateTime now)
        {
            return (AbsoluteExpiryInterval > TimeSpan.Zero && now - entry.AddedUtc >= AbsoluteExpiryInterval)
                || (SlidingWindowInterval > TimeSpan.Zero && now - entry.LastAccessUtc >= SlidingWindowInterval);
        }

        // Drops the least recently used entry; true when it was younger than FloodDetectionInterval.
        private bool Evict()
        {
            Entry entry = _lru.Last.Value;
            bool young = FloodDetectionInterval > TimeSpan.Zero && !IsExpired(entry, DateTime.UtcNow)
                && DateTime.UtcNow - entry.AddedUtc < FloodDetectionInterval;
            RemoveNode(_lru.Last);
            return young;
        }

        private void RemoveNode(LinkedListNode<Entry> node)
        {
            _lru.Remove(node);
            _map.Remove(node.Value.Key);
            OnExpire(node.Value.Key, node.Value.Value);
        }

        private sealed class Entry
        {
            public TKey Key;
            public TValue Value;
            public DateTime AddedUtc;
            public DateTime LastAccessUtc;
        }
    }
}
