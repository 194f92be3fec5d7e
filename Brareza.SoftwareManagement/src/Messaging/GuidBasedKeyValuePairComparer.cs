/*
 * Equality comparer for Guid-keyed groupings: two groups count as equal when their keys match,
 * whatever their elements, and hash by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brareza.SoftwareManagement.Messaging
{
    class GuidBasedKeyValuePairComparer<T> : IEqualityComparer<IGrouping<Guid, T>>
    {
        public bool Equals(IGrouping<Guid, T> x, IGrouping<Guid, T> y)
        {
            return x.Key == y.Key;
        }

        public int GetHashCode(IGrouping<Guid, T> obj)
        {
            return obj.Key.GetHashCode();
        }
    }
}
