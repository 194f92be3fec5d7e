using System;
using System.Collections.Generic;

namespace Brareza.Common.Delegates
{
    // Builds comparisons from conversions.
    public static class Comparisons
    {
        // Compares two values by what the converter makes of them.
        public static Comparison<T> ConvertThenCompare<T, TKey>(Converter<T, TKey> converter)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            return (x, y) => comparer.Compare(converter(x), converter(y));
        }
    }
}
