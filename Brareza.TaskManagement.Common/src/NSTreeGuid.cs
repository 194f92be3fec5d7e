/*
 * Defines a serializable tree Guid type derived from NSItemGuid, with a shared read-only empty
 * instance and constructors that pass their arguments straight to the base.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Common
{
    [Serializable]
    public class NSTreeGuid : NSItemGuid
    {
        /// <summary>
        /// One object for the whole program, with IsReadOnly set at creation, since EmptyTree hands
        /// this same reference to every caller.
        /// </summary>
        private static readonly NSTreeGuid _empty = new NSTreeGuid(Guid.Empty) { IsReadOnly = true };
        public static NSTreeGuid EmptyTree
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
            get
            {
                // No allocation per call, because the static readonly field is assigned only once
                // and comparing to EmptyTree by reference is possible.
                return _empty;
            }
        }
        #region Constructors
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSTreeGuid() : base() { }

        /// <summary>
        /// Build a NSGuid from a Guid
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSTreeGuid(Guid guid) : base(guid) { }

        /// <summary>
        /// Build a Guid from a string
        /// </summary>
        /// <param name="g">The string</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSTreeGuid(String g) : base(g) { }

        /// <summary>
        /// How the bytes are read is left to the base constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSTreeGuid(byte[] b) : base(b) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSTreeGuid(int a, short b, short c, byte[] d) : base(a, b, c, d) { }

        /// <summary>
        /// The eleven parameters are the int, two shorts and eight bytes that make up a Guid,
        /// passed on in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSTreeGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
            : base(a, b, c, d, e, f, g, h, i, j, k) { }
        #endregion
    }
}
