/*
 * Provides the task-instance identifier type, helpers that join BrarezaGuid collections into
 * delimited strings, and predicates that group TaskInstanceStatus values. TaskInstanceGuid follows
 * the version-guid pattern: every constructor forwards to BrarezaGuid, and one read-only empty
 * instance is shared. The Glue helpers build their text in a StringBuilder obtained from
 * StringBuilderCache. The status predicates are built from each other, with IsCompleted and
 * IsEnded composed from IsSucceeded, IsFailed and IsReplicated.
 */
using System;
using System.Xml.Serialization;
using Brareza.DotNetLib;
using System.Linq;
using System.Collections.Generic;
using Brareza.DotNetLib.Threading;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Brareza.TaskManagement.Common {
	[ Serializable ]
	public class TaskInstanceGuid : BrarezaGuid {
		public static TaskInstanceGuid EmptyInstance {
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			[TargetedPatchingOptOut( "Performance critical" )]
			get {
				return _empty;
			}
		}

		/// <summary>
		/// This shared empty instance is handed out by EmptyInstance and flagged read-only because
		/// every caller gets the same object.
		/// </summary>
		static readonly TaskInstanceGuid _empty = new TaskInstanceGuid( Guid.Empty ) {
			IsReadOnly = true,
		};

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskInstanceGuid() { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskInstanceGuid( Guid guid ) : base( guid ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskInstanceGuid( string g ) : base( g ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskInstanceGuid( byte[] b ) : base( b ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskInstanceGuid( int a, short b, short c, byte[] d ) : base( a, b, c, d ) { }

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public TaskInstanceGuid( int a, short b, short c, byte d, byte e, byte f,
				byte g, byte h, byte i, byte j, byte k ) : base( a, b, c, d, e, f, g, h, i, j, k ) { }
	}

	internal static class TaskInstanceGuidExtensions {
		/// <summary>
		/// Example: two guids with delimiter ',' give 'g1','g2', with each value quoted and the
		/// delimiter placed only between items. A null or empty collection gives an empty string,
		/// and each item's text comes from SafeGuid.
		/// </summary>
		public static string GlueSingleQuoted<T>( this ICollection<T> guids, char delimiter ) where T : BrarezaGuid {
			if( guids == null || guids.Count <= 0 ) {
				return string.Empty;
			}

			// The capacity estimate is 40 characters per item, and ToString copies the text out
			// inside the using block, before the builder is disposed.
			using( var sb = StringBuilderCache.Get( guids.Count * 40 ) ) {
				var firstPass = true;

				foreach( var guid in guids ) {
					if( firstPass ) {
						firstPass = false;
					} else {
						sb.Append( delimiter );
					}

					sb.Append( '\'' );
					sb.Append( guid.SafeGuid() );
					sb.Append( '\'' );
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Joins the same way as GlueSingleQuoted but without quotes, giving for example g1,g2.
		/// </summary>
		public static string Glue<T>( this ICollection<T> guids, char delimiter ) where T : BrarezaGuid {
			if ( guids == null || guids.Count <= 0 ) {
				return string.Empty;
			}

			using ( var sb = StringBuilderCache.Get( guids.Count * 40 ) ) {
				var firstPass = true;

				foreach ( var guid in guids ) {
					if ( firstPass ) {
						firstPass = false;
					} else {
						sb.Append( delimiter );
					}

					sb.Append( guid.SafeGuid() );
				}

				return sb.ToString();
			}
		}
	}

	public static class TaskInstanceStatusExtension {
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsCompleted( this TaskInstanceStatus me ) {
			// Failed counts as completed here; only statuses covered by neither IsSucceeded nor
			// IsFailed return false.
			return me.IsSucceeded() || me.IsFailed();
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsSucceeded( this TaskInstanceStatus me ) {
			// Replicated and ReplicationRequested count as success along with Completed, and every
			// other status, Failed included, falls through to false.
			switch ( me ) {
				case TaskInstanceStatus.Completed:
				case TaskInstanceStatus.Replicated:
				case TaskInstanceStatus.ReplicationRequested:
				return true;
			}

			return false;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsFailed( this TaskInstanceStatus me ) {
			return TaskInstanceStatus.Failed == me;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsReplicated( this TaskInstanceStatus me ) {
			return TaskInstanceStatus.Replicated == me;
		}

		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		[TargetedPatchingOptOut( "Performance critical" )]
		public static bool IsEnded( this TaskInstanceStatus me ) {
			// IsCompleted already covers Failed and Replicated, so this returns the same result as
			// IsCompleted for every status.
			return me.IsCompleted() || me.IsFailed() || me.IsReplicated();
		}
	}
}
