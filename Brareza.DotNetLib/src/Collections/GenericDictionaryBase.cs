using System;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.DotNetLib.Collections
{
	/// <summary>
	/// A dictionary whose reads, inserts, changes and removals go through virtual hooks, so a subclass
	/// can adjust keys or keep other structures in step.
	/// </summary>
	[Serializable]
	public class GenericDictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

		protected virtual TValue OnGetValue(TKey key)
		{
			return _items[key];
		}

		protected virtual void OnInsert(TKey key, TValue value)
		{
			_items.Add(key, value);
		}

		protected virtual void OnChange(TKey key, TValue value)
		{
			_items[key] = value;
		}

		protected virtual bool OnRemove(TKey key)
		{
			return _items.Remove(key);
		}

		public virtual bool ContainsKey(TKey key)
		{
			return _items.ContainsKey(key);
		}

		public TValue this[TKey key]
		{
			get { return OnGetValue(key); }
			set
			{
				if (ContainsKey(key))
					OnChange(key, value);
				else
					OnInsert(key, value);
			}
		}

		public void Add(TKey key, TValue value)
		{
			if (ContainsKey(key))
			{
				throw new ArgumentException("An item with the same key has already been added: " + key);
			}
			OnInsert(key, value);
		}

		public bool Remove(TKey key)
		{
			return OnRemove(key);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			if (ContainsKey(key))
			{
				value = OnGetValue(key);
				return true;
			}
			value = default(TValue);
			return false;
		}

		public ICollection<TKey> Keys
		{
			get { return _items.Keys; }
		}

		public ICollection<TValue> Values
		{
			get { return _items.Values; }
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public void Clear()
		{
			_items.Clear();
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly
		{
			get { return false; }
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
		{
			return ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);
		}

		void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);
		}

		bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
		{
			return ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item) && Remove(item.Key);
		}
	}
}
