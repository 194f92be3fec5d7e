/*
 * Defines two version-identifier types on top of BrarezaGuid: ItemVersionGuid and its subclass
 * TaskVersionGuid. Each passes every constructor form straight to the base and keeps one shared
 * read-only empty instance. The internal factories turn a raw Guid or another BrarezaGuid into a
 * version object. They return the shared empty instance for the empty value instead of allocating,
 * and otherwise build a TaskVersionGuid, so even the ItemVersionGuid factories hand back the
 * subclass for real values.
 */
using System;
using Brareza.DotNetLib;
using System.Runtime.CompilerServices;
using System.Runtime;

namespace Brareza.TaskManagement.Common {
	[Serializable]
	public class ItemVersionGuid : BrarezaGuid {
		public static ItemVersionGuid EmptyVersion {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			[TargetedPatchingOptOut( "Performance critical" )]
			get {
				return _empty;
			}
		}

		/// <summary>
		/// This is the single instance returned for the empty value. IsReadOnly is set in the
		/// initializer because every caller of EmptyVersion and of the factories receives this same
		/// object.
		/// </summary>
		static readonly ItemVersionGuid _empty = new ItemVersionGuid(Guid.Empty) {
			IsReadOnly = true,
		};

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public ItemVersionGuid() : base() { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public ItemVersionGuid( Guid guid ) : base( guid ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public ItemVersionGuid( string g ) : base( g ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public ItemVersionGuid( byte[] b ) : base( b ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public ItemVersionGuid( int a, short b, short c, byte[] d ) : base( a, b, c, d ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public ItemVersionGuid( int a, short b, short c, byte d, byte e, byte f,
			byte g, byte h, byte i, byte j, byte k ) : base( a, b, c, d, e, f, g, h, i, j, k ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		internal static ItemVersionGuid CreateItemVersionGuid( Guid guid ) {
			// Example: Guid.Empty yields EmptyVersion itself, so results can be compared to it by
			// reference; any other Guid yields a fresh TaskVersionGuid typed as ItemVersionGuid.
			return guid != Guid.Empty ? new TaskVersionGuid( guid ) : EmptyVersion;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		internal static ItemVersionGuid CreateItemVersionGuid<T>( T guid ) where T : BrarezaGuid {
			// Makes the same choice as the Guid overload but is keyed on the wrapper's own
			// emptiness check, copying its Guid into the new object.
			return guid.IsNotEmpty() ? new TaskVersionGuid( guid.Guid ) : EmptyVersion;
		}
	}

	[Serializable]
	public class TaskVersionGuid : ItemVersionGuid {
		public static TaskVersionGuid EmptyTask {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			[TargetedPatchingOptOut( "Performance critical" )]
			get {
				return _empty;
			}
		}

		/// <summary>
		/// A separate empty instance of the subclass lets CreateTaskVersionGuid return a
		/// TaskVersionGuid without a cast; it is a different object from
		/// ItemVersionGuid.EmptyVersion.
		/// </summary>
		static readonly TaskVersionGuid _empty = new TaskVersionGuid(Guid.Empty) {
			IsReadOnly = true,
		};

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskVersionGuid() : base() { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskVersionGuid( Guid guid ) : base( guid ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskVersionGuid( string g ) : base( g ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskVersionGuid( byte[] b ) : base( b ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskVersionGuid( int a, short b, short c, byte[] d ) : base( a, b, c, d ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskVersionGuid( int a, short b, short c, byte d, byte e, byte f,
			byte g, byte h, byte i, byte j, byte k ) : base( a, b, c, d, e, f, g, h, i, j, k ) { }

		internal static TaskVersionGuid CreateTaskVersionGuid( Guid guid ) {
			return guid != Guid.Empty ? new TaskVersionGuid( guid ) : EmptyTask;
		}

		internal static TaskVersionGuid CreateTaskVersionGuid<T>( T guid ) where T : BrarezaGuid {
			// Uses IsNullOrEmpty here, where the matching ItemVersionGuid factory uses IsNotEmpty.
			return !guid.IsNullOrEmpty() ? new TaskVersionGuid( guid.Guid ) : EmptyTask;
		}
	}
}
