using System.Collections.ObjectModel;

namespace Brareza.Common.Collections.Generic
{
    // One shared read-only empty collection per element type.
    public static class EmptyCollection<T>
    {
        public static readonly ReadOnlyCollection<T> Instance = new ReadOnlyCollection<T>(EmptyArray<T>.Instance);
    }
}
