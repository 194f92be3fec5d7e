using System;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// A read-only list: a copy of the given list, or, when asked to wrap it, a view of it.
    /// </summary>
    [Serializable]
    public class ReadOnlyList<T> : System.Collections.Generic.IReadOnlyList<T>
    {
        private readonly IList<T> _inner;

        public ReadOnlyList(IList<T> list)
            : this(list, false)
        {
        }

        public ReadOnlyList(IList<T> list, bool wrap)
        {
            _inner = wrap ? list : new List<T>(list);
        }

        public T this[int index]
        {
            get { return _inner[index]; }
        }

        public int Count
        {
            get { return _inner.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _inner.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
