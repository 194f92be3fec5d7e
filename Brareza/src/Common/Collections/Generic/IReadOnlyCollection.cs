using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// A collection that can be read but not changed through this view.
    /// </summary>
    public interface IReadOnlyCollection<T> : IEnumerable<T>
    {
        int Count { get; }

        bool Contains(T item);

        void CopyTo(T[] array, int arrayIndex);
    }
}
