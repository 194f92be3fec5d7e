using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.NS.Utilities
{
    internal static class NsResponseOps
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining), TargetedPatchingOptOut("Performance critical")]
        public static String SafeMax(this String s, int max, bool ellipsis = true)
        {
            if (s != null)
            {
                if (s.Length > max)
                {
                    return s.Substring(0, max) + (ellipsis ? " ..." : null);
                }
                else return s;
            }
            return null;
        }
    }
}
