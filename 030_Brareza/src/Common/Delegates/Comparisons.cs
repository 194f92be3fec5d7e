using System;
using System.Collections.Generic;

namespace Brareza.Common.Delegates
{
    /// <summary>
    /// Builds comparisons from conversions.
    /// </summary>
    public static class Comparisons
    {
        /// <summary>
        /// Compares two values by what the converter makes of them.
        /// </summary>
        public static Comparison<T> ConvertThenCompare<T, TKey>(Converter<T, TKey> converter)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;
            return (x, y) => comparer.Compare(converter(x), converter(y));
        }
    }
}
