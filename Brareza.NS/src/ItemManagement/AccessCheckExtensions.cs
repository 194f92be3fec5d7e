/*
 * Extension helpers for access checks: one reads the access-check object from an item that
 * provides one, and the other gets or lazily creates a typed entry in a Guid-keyed bag.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.NS.ItemManagement
{
    public static class AccessCheckExtensions
    {
        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static IAccessCheck<TArea, TArgument> GetAccessCheck<TArea, TArgument> (this IItem item)
        {
            // An item that does not implement the provider for this exact TArea/TArgument pair
            // yields null rather than an exception.
            var provider = item as IAccessCheckProvider<TArea, TArgument>;
            if (provider == null) {
                return null;
            }

            return provider.AccessCheck;
        }

        [MethodImpl (MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public static TValue EnsureEntry<TValue, TArgument> (this IAccessCheckBag<TArgument> bag, Guid key)
            where TValue : new()
        {
            if (bag == null) {
                return default (TValue);
            }

            object entry;
            // A missing key gets a new TValue stored under it, so later calls with that key return
            // the same instance.
            if (!bag.TryGetValue (key, out entry)) {
                entry = new TValue();
                bag[key] = entry;
            }

            return (TValue)entry;
        }
    }
}
