using System.Collections;
using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// A read-only view over a collection; it shows later changes of the collection.
    /// </summary>
    public class ReadOnlyCollectionView<T> : IReadOnlyCollection<T>
    {
        private readonly ICollection<T> _inner;

        public ReadOnlyCollectionView(ICollection<T> inner)
        {
            _inner = inner;
        }

        public int Count
        {
            get { return _inner.Count; }
        }

        public bool Contains(T item)
        {
            return _inner.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _inner.CopyTo(array, arrayIndex);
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
