using System;
using System.Collections.Generic;
using Brareza.DotNetLib;
using System.Runtime.InteropServices;

namespace Brareza.DotNetLib.EventSystem
{
	/// <summary>
	/// collection class for delegates for a given event
	/// </summary>
	public class BrarezaEventDelegateCollection : System.Collections.Generic.List<BrarezaEventDelegate>
	{
		public BrarezaEventDelegateCollection() : base()
		{
			return;
		}

		public BrarezaEventDelegateCollection( int capacity ) : base( capacity )
		{
			return;
		}
	}
}

namespace Brareza.DotNetLib
{
    /// <summary>
    /// Extension methods on class BrarezaGuid, to avoid some common mistakes.
    /// All inlined, since they are just wrappers around the actual Guid.
    /// Guid is a struct, and thus never null.
    /// But if it's boxed, then we can get a null reference exception when accessed.
    /// This often comes up when using 'as' instead of an explicit cast to convert
    /// an object to a Guid, leading to a null if invalid.
    /// So these methods are to avoid forgetting the null check
    /// </summary>
    internal static class BrarezaGuidExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        internal static bool IsEmpty(this BrarezaGuid me)
        {
            return me.IsNullOrEmpty();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        internal static bool IsNullOrEmpty(this BrarezaGuid me)
        {
            return me == null || me.Guid == Guid.Empty;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        internal static bool IsNotEmpty(this BrarezaGuid me)
        {
            return me != null && me.Guid != Guid.Empty;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        internal static Guid SafeGuid(this BrarezaGuid me)
        {
            return me == null ? Guid.Empty : me.Guid;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        [System.Runtime.TargetedPatchingOptOut("Performance critical")]
        internal static T MakeReadOnly<T>(this T me) where T : BrarezaGuid
        {
            return me;
        }

    }
}
