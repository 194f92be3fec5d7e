using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Brareza.Common.Collections.Generic
{
    /// <summary>
    /// Represents a Dictionary implementation that automatically removes
    /// a key-value pair if the value is set to null.
    /// Dictionary performance has not been modified.
    /// </summary>
    /// <typeparam name="TKey">the type of the keys</typeparam>
    /// <typeparam name="TValue">the type of the values. Must be a reference type (class), so that null can stand for a missing value.</typeparam>
    [Serializable]
    public class NullableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
        where TValue : class
    {
        #region Construction
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public NullableDictionary()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public NullableDictionary(int capacity)
            : base(capacity)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public NullableDictionary(int capacity, IEqualityComparer<TKey> comparer)
            : base(capacity, comparer)
        {
        }

        /// <summary>
        /// Required so the serialized form can be rebuilt through the base dictionary's
        /// deserialization.
        /// </summary>
        protected NullableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        /// <summary>
        /// Gets or sets a value. Specifying null as value will automatically remove the key if it exists.
        /// </summary>
        public new TValue this[TKey key]
        {
            // The indexer hides the base one rather than overriding it, so code holding this
            // object as a Dictionary<TKey, TValue> still gets the base behaviour: a throw on a
            // missing key and null stored as a value.
            [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
            get
            {
                TValue value;
                // A missing key reads as null, which is indistinguishable from a null value, since
                // a null value is never stored.
                if (!TryGetValue(key, out value))
                {
                    return null;
                }
                return value;
            }
            set
            {
                // Comparing as object keeps this a plain reference check.
                if ((object)value != null)
                {
                    base[key] = value;
                }
                else
                {
                    // Removing an absent key just returns false, so assigning null to a missing
                    // key does nothing.
                    Remove(key);
                }
            }
        }
    }
}
