/*
 * A dictionary of objects keyed by Guid that also carries one argument of type T, set at
 * construction.
 */
using System.Collections.Generic;

namespace Brareza.NS.ItemManagement
{
    public class AccessCheckBag<T> : Dictionary<System.Guid, object>, IAccessCheckBag<T>
    {
        public AccessCheckBag(T argument, int capacity = 3)
            : base(capacity)
        {
            Argument = argument;
        }

        public T Argument
        {
            get; private set;
        }
    }
}
