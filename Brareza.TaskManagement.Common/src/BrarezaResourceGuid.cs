/*
 * Defines two strongly typed GUID wrappers layered on BrarezaGuid: NSItemGuid and its subclass
 * BrarezaResourceGuid. Each class forwards every constructor form straight to its base and keeps
 * one shared read-only empty instance. The conversion helpers return that shared instance instead
 * of allocating a new object whenever the input is empty. CreateNSItemGuid rewraps any BrarezaGuid
 * subtype as a plain NSItemGuid. BrarezaResourceGuid adds an implicit conversion from System.Guid
 * that follows the same empty rule.
 */
using Brareza.DotNetLib;
using System;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.TaskManagement.Common
{
	[Serializable]
	public class NSItemGuid : BrarezaGuid
	{
		/// <summary>
		/// The same object is handed to every caller of EmptyItem and CreateNSItemGuid, so it is
		/// marked IsReadOnly at construction.
		/// </summary>
		private static readonly NSItemGuid _empty = new NSItemGuid(Guid.Empty) { IsReadOnly = true };

		public static NSItemGuid EmptyItem
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return _empty; }
		}

		#region ctor
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public NSItemGuid()
			: base()
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public NSItemGuid(Guid guid)
			: base(guid)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public NSItemGuid(string g)
			: base(g)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public NSItemGuid(byte[] b)
			: base(b)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public NSItemGuid(int a, short b, short c, byte[] d)
			: base(a, b, c, d)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public NSItemGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
			: base(a, b, c, d, e, f, g, h, i, j, k)
		{
		}
		#endregion ctor

		#region static
		/// <summary>
		/// Copies the Guid of any BrarezaGuid subtype into a new NSItemGuid, so the result's
		/// runtime type is NSItemGuid even for a BrarezaResourceGuid argument. An empty input
		/// yields the shared EmptyItem rather than a new object.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		internal static NSItemGuid CreateNSItemGuid<T>(T guid)
			where T : BrarezaGuid
		{
			return guid.IsNotEmpty() ? new NSItemGuid(guid.Guid) : EmptyItem;
		}
		#endregion static

		// Note that strong-typed guids can't have any extra properties or methods,
		// otherwise object serialized to binary will not be restored back correctly.
	}

	[Serializable]
	public class BrarezaResourceGuid : NSItemGuid
	{
		/// <summary>
		/// Read-only shared empty resource, separate from NSItemGuid.EmptyItem so its type stays
		/// BrarezaResourceGuid.
		/// </summary>
		private static readonly BrarezaResourceGuid _empty = new BrarezaResourceGuid(Guid.Empty) { IsReadOnly = true };

		/// <summary>
		/// Returns the one empty instance typed as BrarezaResourceGuid, which is a different object
		/// from NSItemGuid.EmptyItem.
		/// </summary>
		public static BrarezaResourceGuid EmptyResource
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			[TargetedPatchingOptOut("Performance critical")]
			get { return _empty; }
		}

		#region ctor
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public BrarezaResourceGuid()
			: base()
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public BrarezaResourceGuid(Guid guid)
			: base(guid)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public BrarezaResourceGuid(string g)
			: base(g)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public BrarezaResourceGuid(byte[] b)
			: base(b)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public BrarezaResourceGuid(int a, short b, short c, byte[] d)
			: base(a, b, c, d)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		public BrarezaResourceGuid(int a, short b, short c, byte d, byte e, byte f, byte g, byte h, byte i, byte j, byte k)
			: base(a, b, c, d, e, f, g, h, i, j, k)
		{
		}
		#endregion ctor

		#region static
		/// <summary>
		/// Lets a plain System.Guid be assigned where a BrarezaResourceGuid is expected. Guid.Empty
		/// maps to the shared EmptyResource and any other value maps to a new instance. The
		/// Obsolete attribute makes each use of this conversion raise a compiler warning.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[TargetedPatchingOptOut("Performance critical")]
		[Obsolete("Will be obsoleted after 8.1, QX @ 2017/01/10")]
		public static implicit operator BrarezaResourceGuid(Guid guid)
		{
			return guid != Guid.Empty ? new BrarezaResourceGuid(guid) : EmptyResource;
		}
		#endregion static
	}
}
