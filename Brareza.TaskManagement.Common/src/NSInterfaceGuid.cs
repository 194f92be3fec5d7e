/*
 * Defines a serializable Guid wrapper that adds a shared empty instance and passes each
 * constructor form (none, Guid, string, byte array, component values) straight to the base class.
 * The constructors carry inlining hints and have no logic of their own.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

using Brareza.DotNetLib;

namespace Brareza.TaskManagement.Common
{

    /// <summary>
    /// General AeXNS object class
    /// </summary>
    [Serializable]
    public class NSInterfaceGuid : BrarezaGuid
    {
        /// <summary>
        /// Built once from Guid.Empty and flagged IsReadOnly at creation, because every caller of
        /// EmptyInterface gets this same object.
        /// </summary>
        private static readonly NSInterfaceGuid _empty = new NSInterfaceGuid(Guid.Empty) { IsReadOnly = true };

        /// <summary>
        /// An empty Guid object
        /// </summary>
        public static NSInterfaceGuid EmptyInterface
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining),TargetedPatchingOptOut("Performance critical")]
            get
            {
                // Returns the shared instance rather than a new one, so reference equality holds
                // across callers.
                return _empty;
            }
        }
        #region Constructors

        /// <summary>
        /// Standard constructor
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSInterfaceGuid(): base()
        {
            
        }

        /// <summary>
        /// Build a NSGuid from a Guid
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSInterfaceGuid(Guid guid) : base(guid) { }
        
        /// <summary>
        /// Build a Guid from a string
        /// </summary>
        /// <param name="g">The string</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSInterfaceGuid(String g) : base(g) {}
        
        /// <summary>
        /// Passes the bytes unchanged to the base constructor, which decides how they map to the
        /// Guid.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSInterfaceGuid(byte[] b) : base(b) {}
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSInterfaceGuid(int a, short b, short c, byte[] d) : base(a,b,c,d) {}
        
        /// <summary>
        /// Takes the eleven Guid fields separately, one int, two shorts and eight bytes, matching
        /// the component layout of System.Guid.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
        public NSInterfaceGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
            : base(a,b,c,d,e,f,g,h,i,j,k) {}
        #endregion
    }
}
