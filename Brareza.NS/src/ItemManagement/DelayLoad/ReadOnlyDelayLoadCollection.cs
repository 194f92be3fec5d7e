using System;
using System.Collections;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Scoping;

namespace Brareza.NS.ItemManagement.DelayLoad
{
	/// <summary>
	/// A read-only view of a delay-load collection.
	/// </summary>
	[Serializable]
	public class ReadOnlyDelayLoadCollection<T> : IReadOnlyDelayLoadCollection<T> where T : class, IItem
	{
		private readonly DelayLoadCollection<T> _inner;

		public ReadOnlyDelayLoadCollection(DelayLoadCollection<T> inner)
		{
			_inner = inner ?? new DelayLoadCollection<T>();
		}

		public int Count { get { return _inner.Count; } }

		public bool Contains(T item) { return _inner.Contains(item); }

		public void CopyTo(T[] array, int arrayIndex) { _inner.CopyTo(array, arrayIndex); }

		public bool ContainsKey(Guid key) { return _inner.ContainsKey(key); }

		public bool ContainsInstance(Guid key) { return _inner.ContainsInstance(key); }

		public void EnsureLoaded() { _inner.EnsureLoaded(); }

		public Brareza.Common.Collections.Generic.IReadOnlyCollection<Guid> Keys { get { return _inner.Keys; } }

		public Brareza.Common.Collections.Generic.IReadOnlyCollection<T> Values { get { return _inner.Values; } }

		public T this[Guid key] { get { return _inner[key]; } }

		public bool TryGetValue(Guid key, out T value) { return _inner.TryGetValue(key, out value); }

		public IEnumerator<T> GetEnumerator() { return _inner.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
