using System;
using System.Collections.Generic;
using System.Reflection;

namespace Brareza.DotNetLib.Collections
{
    /// <summary>
    /// Orders objects by the text of one of their properties, ignoring case; null sorts first.
    /// </summary>
    public class CaseInsensitiveStringSortComparer<T> : IComparer<T>
    {
        private readonly string _propertyName;

        public CaseInsensitiveStringSortComparer(string propertyName)
        {
            _propertyName = propertyName;
        }

        public int Compare(T x, T y)
        {
            return string.Compare(Text(x), Text(y), StringComparison.CurrentCultureIgnoreCase);
        }

        private string Text(T item)
        {
            if (item == null)
                return null;
            PropertyInfo property = item.GetType().GetProperty(_propertyName);
            object value = property != null ? property.GetValue(item, null) : null;
            return value != null ? value.ToString() : null;
        }
    }
}
