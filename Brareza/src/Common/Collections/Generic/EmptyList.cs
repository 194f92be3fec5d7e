using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brareza.Common.Collections.Generic
{
    // One shared read-only empty list per element type.
    public static class EmptyList<T>
    {
        public static readonly IList<T> Instance = new ReadOnlyCollection<T>(EmptyArray<T>.Instance);
    }
}
