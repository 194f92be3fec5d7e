using System;
using System.Collections;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// A list that tells its owner of every insert (before, so the owner can refuse it) and every removal (after).
	/// </summary>
	[Serializable]
	public class DelegatedArrayList : ArrayList
	{
		private readonly Insert m_onInsert;
		private readonly Remove m_onRemove;

		public DelegatedArrayList(Insert onInsert, Remove onRemove)
		{
			m_onInsert = onInsert;
			m_onRemove = onRemove;
		}

		public override int Add(object value)
		{
			m_onInsert(this, Count, value);
			return base.Add(value);
		}

		public override void Insert(int index, object value)
		{
			m_onInsert(this, index, value);
			base.Insert(index, value);
		}

		public override void RemoveAt(int index)
		{
			object value = this[index];
			base.RemoveAt(index);
			m_onRemove(this, index, value);
		}

		public override void Remove(object obj)
		{
			int index = IndexOf(obj);
			if (index >= 0)
				RemoveAt(index);
		}

		public override void Clear()
		{
			while (Count > 0)
				RemoveAt(Count - 1);
		}
	}
}
