/*
 * Provides bit-mask tests for EHttpHandleOptions values.
 */
using System.Runtime;
using System.Runtime.CompilerServices;


namespace Brareza.NS
{
    internal static class HttpHandleOptionsExtensions
    {
      /// <summary>
      /// True only when every bit of w is set; an empty w always gives true.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      [TargetedPatchingOptOut("Performance critical")]
      public static bool Is(this EHttpHandleOptions me, EHttpHandleOptions w) =>
        (me & w) == w;


      /// <summary>
      /// True when at least one bit of w is set; an empty w gives false.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      [TargetedPatchingOptOut("Performance critical")]
      public static bool IsAny(this EHttpHandleOptions me, EHttpHandleOptions w) =>
        (me & w) != 0;
    }
}
