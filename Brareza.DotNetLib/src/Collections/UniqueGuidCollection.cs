using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brareza.DotNetLib.Collections
{
	/// <summary>
	/// Guids in the order first added; adding one that is already there does nothing.
	/// </summary>
	[Serializable]
	public class UniqueGuidCollection : IEnumerable<Guid>
	{
		private readonly List<Guid> _keys;
		private readonly HashSet<Guid> _set;

		public UniqueGuidCollection()
			: this(16)
		{
		}

		public UniqueGuidCollection(int capacity)
		{
			_keys = new List<Guid>(capacity);
			_set = new HashSet<Guid>();
		}

		public int Count
		{
			get { return _keys.Count; }
		}

		public ReadOnlyCollection<Guid> Keys
		{
			get { return _keys.AsReadOnly(); }
		}

		public bool Contains(Guid guid)
		{
			return _set.Contains(guid);
		}

		public bool Add(Guid guid)
		{
			if (!_set.Add(guid))
			{
				return false;
			}
			_keys.Add(guid);
			return true;
		}

		public void Add(IEnumerable<Guid> guids)
		{
			foreach (Guid guid in guids)
			{
				Add(guid);
			}
		}

		public IEnumerator<Guid> GetEnumerator()
		{
			return _keys.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
