using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// A collection that holds each value at most once.
    /// </summary>
    public interface ISet<T> : ICollection<T>
    {
        /// <summary>
        /// Reads whether the value is held; setting true adds it, false removes it.
        /// </summary>
        bool this[T item] { get; set; }

        void AddRange(IEnumerable<T> other);

        void RemoveRange(IEnumerable<T> other);

        /// <summary>
        /// Keeps only the values that other also holds.
        /// </summary>
        void Intersect(ICollection<T> other);

        bool ContainsAll(IEnumerable<T> other);

        bool ContainsNone(IEnumerable<T> other);
    }
}
