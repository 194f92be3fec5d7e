using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Scoping;

namespace Brareza.NS.ItemManagement.DelayLoad
{
	/// <summary>
	/// Items kept by guid and loaded on first use: guids can be added without loading, and an item is read when its value is asked for.
	/// </summary>
	[Serializable]
	public class DelayLoadCollection<T> : IDelayLoadCollection<T>, IReadOnlyDelayLoadCollection<T> where T : class, IItem
	{
		private readonly Dictionary<Guid, T> _items = new Dictionary<Guid, T>();

		public DelayLoadCollection()
		{
		}

		public DelayLoadCollection(IEnumerable<Guid> keys)
		{
			AddRange(keys);
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public void Add(Guid key)
		{
			if (!_items.ContainsKey(key))
				_items.Add(key, null);
		}

		public void Add(T item)
		{
			_items[item.Guid] = item;
		}

		public void AddRange(IEnumerable<T> collection)
		{
			foreach (T item in collection)
				Add(item);
		}

		public void AddRange(IEnumerable<Guid> collection)
		{
			foreach (Guid key in collection)
				Add(key);
		}

		public bool ContainsKey(Guid key)
		{
			return _items.ContainsKey(key);
		}

		/// <summary>
		/// True when the item of the key is held and already loaded.
		/// </summary>
		public bool ContainsInstance(Guid key)
		{
			T item;
			return _items.TryGetValue(key, out item) && item != null;
		}

		public bool Contains(T item)
		{
			return item != null && _items.ContainsKey(item.Guid);
		}

		public bool Remove(Guid key)
		{
			return _items.Remove(key);
		}

		public bool Remove(T item)
		{
			return item != null && _items.Remove(item.Guid);
		}

		public void Clear()
		{
			_items.Clear();
		}

		/// <summary>
		/// Loads every item not yet loaded; keys of items that no longer exist are dropped.
		/// </summary>
		public void EnsureLoaded()
		{
			foreach (Guid key in _items.Where(p => p.Value == null).Select(p => p.Key).ToList())
			{
				T item;
				if (Item.TryGetItem(key, out item))
					_items[key] = item;
				else
					_items.Remove(key);
			}
		}

		public Brareza.Common.Collections.Generic.IReadOnlyCollection<Guid> Keys
		{
			get { return new ReadOnlyCollectionView<Guid>(_items.Keys); }
		}

		public Brareza.Common.Collections.Generic.IReadOnlyCollection<T> Values
		{
			get
			{
				EnsureLoaded();
				return new ReadOnlyCollectionView<T>(_items.Values);
			}
		}

		public T this[Guid key]
		{
			get
			{
				T item;
				return TryGetValue(key, out item) ? item : null;
			}
			set { _items[key] = value; }
		}

		public bool TryGetValue(Guid key, out T value)
		{
			if (!_items.TryGetValue(key, out value))
				return false;
			if (value == null && Item.TryGetItem(key, out value))
				_items[key] = value;
			return value != null;
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			EnsureLoaded();
			_items.Values.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			EnsureLoaded();
			return _items.Values.ToList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
