/*
 * Gives job node ids a type of their own on top of BrarezaGuid, with one shared empty instance and
 * one constructor for each base constructor, each passing its arguments on unchanged.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.TaskManagement.Common
{
	[System.Serializable]
	public class JobNodeGuid : DotNetLib.BrarezaGuid
	{
        /// <summary>
        /// Empty guid to be used for re-setting fields
        /// </summary>
        private static readonly JobNodeGuid _empty = new JobNodeGuid(System.Guid.Empty) { IsReadOnly = true };

		/// <summary>
		/// Every call returns the same object, built once from Guid.Empty with IsReadOnly set, so
		/// callers share it rather than getting a fresh copy.
		/// </summary>
		public static JobNodeGuid EmptyNode
		{
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [TargetedPatchingOptOut("Performance critical")]
			get { return _empty; }
		}

        /// <summary>
        /// AggressiveInlining asks the JIT to inline these small members, and
        /// TargetedPatchingOptOut lets that inlining cross assembly boundaries in native images.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
		public JobNodeGuid()
		{
		}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
		public JobNodeGuid (System.Guid guid) : base(guid)
		{
		}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
		public JobNodeGuid (string g) : base(g)
		{
		}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
		public JobNodeGuid (byte[] b) : base(b)
		{
		}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
		public JobNodeGuid (int a, short b, short c, byte[] d) : base (a,b,c,d)
		{
		}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [TargetedPatchingOptOut("Performance critical")]
		public JobNodeGuid (int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k) : base (a,b,c,d,e,f,g,h,i,j,k)
		{
		}
    }
}
