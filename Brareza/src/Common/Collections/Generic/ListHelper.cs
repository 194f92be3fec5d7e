using System;
using System.Collections.Generic;
using System.Linq;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// Small operations on lists that the framework lacks for IList and IEnumerable.
    /// </summary>
    public static class ListHelper
    {
        public static bool IsNullOrEmpty<T>(IEnumerable<T> collection)
        {
            return collection == null || !collection.Any();
        }

        // The elements in consecutive lists of at most batchSize, in order.
        public static IEnumerable<List<T>> InBatchesOf<T>(this IEnumerable<T> collection, int batchSize)
        {
            var batch = new List<T>(batchSize);
            foreach (T item in collection)
            {
                batch.Add(item);
                if (batch.Count == batchSize)
                {
                    yield return batch;
                    batch = new List<T>(batchSize);
                }
            }
            if (batch.Count > 0)
                yield return batch;
        }

        /// <summary>
        /// Some element of the collection (the first enumerated), or the default when it is empty.
        /// </summary>
        public static T GetAny<T>(IEnumerable<T> collection)
        {
            return collection == null ? default(T) : collection.FirstOrDefault();
        }

        public static void RemoveRange<T>(IList<T> list, int index, int count)
        {
            for (int i = 0; i < count; i++)
                list.RemoveAt(index);
        }

        /// <summary>
        /// Sorts the list in place (stable).
        /// </summary>
        public static void Sort<T>(IList<T> list, Comparison<T> comparison)
        {
            T[] sorted = list.OrderBy(x => x, Comparer<T>.Create(comparison)).ToArray();
            for (int i = 0; i < sorted.Length; i++)
                list[i] = sorted[i];
        }

        public static T[] ToArray<T>(IEnumerable<T> collection)
        {
            return collection == null ? new T[0] : collection.ToArray();
        }
    }
}
