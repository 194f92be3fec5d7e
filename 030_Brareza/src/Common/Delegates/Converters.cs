using System.Collections.Generic;

namespace Brareza.Common.Delegates
{
    /// <summary>
    /// Conversions between single values and collections.
    /// </summary>
    public static class Converters
    {
        public static List<T> OneToList<T>(this T item)
        {
            return new List<T> { item };
        }
    }
}
