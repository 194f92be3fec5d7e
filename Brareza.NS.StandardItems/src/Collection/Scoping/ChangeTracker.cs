using System;
using System.Collections.Generic;

namespace Brareza.NS.StandardItems.Collection.Scoping
{
	// Pending moves (key to new parent) and removals of keys. A key is never both moved and removed: the later change replaces the earlier one.
	[Serializable]
	class ChangeTracker<TKey, TValue>
	{
		Dictionary<TKey, TValue> m_moves = new Dictionary<TKey, TValue>();
		List<TKey> m_removes = new List<TKey>();

		public bool ContainsChanges
		{
			get { return m_moves.Count > 0 || m_removes.Count > 0; }
		}

		public IEnumerable<KeyValuePair<TKey, TValue>> Moves
		{
			get { return new List<KeyValuePair<TKey, TValue>>(m_moves); }
		}

		public IEnumerable<TKey> Removes
		{
			get { return new List<TKey>(m_removes); }
		}

		public void Move(TKey key, TValue newParent)
		{
			m_removes.Remove(key);
			m_moves[key] = newParent;
		}

		public void Remove(TKey key)
		{
			m_moves.Remove(key);
			if (!m_removes.Contains(key))
				m_removes.Add(key);
		}

		public void Clear()
		{
			m_moves.Clear();
			m_removes.Clear();
		}
	}
}
