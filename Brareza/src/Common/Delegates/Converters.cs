using System.Collections.Generic;

namespace Brareza.Common.Delegates
{
    // Conversions between single values and collections.
    public static class Converters
    {
        public static List<T> OneToList<T>(this T item)
        {
            return new List<T> { item };
        }
    }
}
