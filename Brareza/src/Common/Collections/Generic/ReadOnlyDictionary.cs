using System;
using System.Collections.Generic;

namespace Brareza.Common.Collections.Generic
{
    // A read-only view of a dictionary.
    [Serializable]
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary)
        {
        }
    }
}
