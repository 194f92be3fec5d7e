/*
 * Wraps a 64-bit counter so every read, write and increment goes through Interlocked, keeping each
 * operation atomic even on runtimes where a plain long read is not. Next returns the incremented
 * value, so concurrent callers each receive a distinct number. IsLessThan reads once and then
 * compares, so its answer may already be out of date when the caller acts on it.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// Life example: CSLogEventArgs.EventDataIndex
	/// <see cref="http://stackoverflow.com/questions/972307/can-you-locally-lock-an-integer-in-c-sharp/972321#972321"/>
	/// </summary>
	public sealed class InterlockedLong
	{
		private long _value;

		public long Value
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			[ TargetedPatchingOptOut( "Performance critical" ) ]
			get { return Interlocked.Read( ref _value ); }

			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			[ TargetedPatchingOptOut( "Performance critical" ) ]
			set { Interlocked.Exchange( ref _value, value ); }
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		[ TargetedPatchingOptOut( "Performance critical" ) ]
		public long Next( )
		{
			return Interlocked.Increment( ref _value );
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		[ TargetedPatchingOptOut( "Performance critical" ) ]
		public void Set( long value )
		{
			Value = value;
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		[ TargetedPatchingOptOut( "Performance critical" ) ]
		public bool IsLessThan( long value )
		{
			return Value < value;
		}

		public override string ToString( )
		{
			return Value.ToString( );
		}
	}
}
