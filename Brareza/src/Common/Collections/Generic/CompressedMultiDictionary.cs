using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// A MultiDictionary for large, long-lived maps: value sets are trimmed to their size as they
    /// are stored.
    /// </summary>
    [Serializable]
    public class CompressedMultiDictionary<TKey, TValue> : MultiDictionary<TKey, TValue>
    {
        public CompressedMultiDictionary()
        {
        }

        protected CompressedMultiDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public new ISet<TValue> this[TKey key]
        {
            get { return base[key]; }
            set
            {
                HashSet<TValue> hashSet = value as HashSet<TValue>;
                if (hashSet != null)
                {
                    hashSet.TrimExcess();
                }
                base[key] = value;
            }
        }
    }
}
