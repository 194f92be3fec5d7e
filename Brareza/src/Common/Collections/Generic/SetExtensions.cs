using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    public static class SetExtensions
    {
        /// <summary>
        /// True for a null set or one with no values.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this ISet<T> set)
        {
            return set == null || set.Count == 0;
        }

        // True for a null sequence or one with no values.
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> collection)
        {
            if (collection == null)
                return true;
            ICollection<T> counted = collection as ICollection<T>;
            if (counted != null)
                return counted.Count == 0;
            using (IEnumerator<T> values = collection.GetEnumerator())
                return !values.MoveNext();
        }

        /// <summary>
        /// One of the set's values, or the default value for an empty set.
        /// </summary>
        public static T GetAny<T>(this ISet<T> set)
        {
            foreach (T item in set)
            {
                return item;
            }
            return default(T);
        }
    }
}
