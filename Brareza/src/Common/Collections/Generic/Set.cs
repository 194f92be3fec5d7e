using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// A hash set that also offers the Brareza set operations.
    /// </summary>
    [Serializable]
    public class Set<T> : HashSet<T>, ISet<T>
    {
        public Set()
        {
        }

        public Set(int capacity)
            : base(capacity)
        {
        }

        public Set(IEnumerable<T> collection)
            : base(collection ?? new T[0])
        {
        }

        public Set(IEqualityComparer<T> comparer)
            : base(comparer)
        {
        }

        public Set(IEnumerable<T> collection, IEqualityComparer<T> comparer)
            : base(collection ?? new T[0], comparer)
        {
        }

        protected Set(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public bool this[T item]
        {
            get { return Contains(item); }
            set
            {
                if (value)
                {
                    Add(item);
                }
                else
                {
                    Remove(item);
                }
            }
        }

        public void AddRange(IEnumerable<T> other)
        {
            if (other != null)
            {
                UnionWith(other);
            }
        }

        public void RemoveRange(IEnumerable<T> other)
        {
            if (other != null)
            {
                ExceptWith(other);
            }
        }

        public void Intersect(ICollection<T> other)
        {
            RemoveWhere(item => !other.Contains(item));
        }

        public bool ContainsAll(IEnumerable<T> other)
        {
            foreach (T item in other)
            {
                if (!Contains(item))
                {
                    return false;
                }
            }
            return true;
        }

        public bool ContainsNone(IEnumerable<T> other)
        {
            foreach (T item in other)
            {
                if (Contains(item))
                {
                    return false;
                }
            }
            return true;
        }

        public T[] ToArray()
        {
            T[] array = new T[Count];
            CopyTo(array);
            return array;
        }

        /// <summary>
        /// The values of first that second does not hold, as a new set.
        /// </summary>
        public static Set<T> Difference(IEnumerable<T> first, IEnumerable<T> second)
        {
            Set<T> result = new Set<T>(first);
            result.RemoveRange(second);
            return result;
        }

        /// <summary>
        /// The values both first and second hold, as a new set.
        /// </summary>
        public static Set<T> Intersection(IEnumerable<T> first, IEnumerable<T> second)
        {
            Set<T> result = new Set<T>(first);
            result.IntersectWith(second);
            return result;
        }
    }
}
