using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Brareza.Common.Threading
{
	public class TimeoutCheck : IDisposable
	{
		// For better performance
		// Ticks
		// TimeSpan(0, 0, 5)  == TimeSpan.TicksPerSecond * 5
		// TimeSpan(1, 30, 0) == TimeSpan.TicksPerMinute * 90
		// TimeSpan(1, 0, 0)  == TimeSpan.TicksPerHour

		public long				Ticks;
		long					_lastReadyTimeTicks;

		public TimeoutCheck( long ticks, bool ready )
		{
			Ticks = ticks;
			// MinValue ticks is 0, so the first check reports ready at once; otherwise it waits a
			// full period from now.
			_lastReadyTimeTicks = ( ready ? DateTime.MinValue.Ticks : DateTime.UtcNow.Ticks );
		}

		public TimeoutCheck( )
			: this( TimeSpan.TicksPerSecond, true )
		{ }

		public TimeoutCheck( long ticks )
			: this( ticks, false )
		{ }

		public TimeoutCheck( TimeSpan span, bool ready )
			: this( span.Ticks, ready )
		{ }

		public void Dispose( )
		{ }

		public DateTime LastReadyTime
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return new DateTime( Interlocked.Read( ref _lastReadyTimeTicks ) ).ToLocalTime( ); }
		}

		/// <summary>
		/// Total elapsed ticks from the "lastReadyTime". Invalid if lastReadyTime == 0.
		/// </summary>
		public long Elapsed
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return DateTime.UtcNow.Ticks - _lastReadyTimeTicks; }
		}

		/// <summary>
		/// Returns the ticks left until Hail to Schrodinger.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public long Eta( long ticks )
		{
			// Negative once the period has passed.
			return ( ticks - Elapsed );
		}

		/// <summary>
		/// Returns the ticks left until Hail to Schrodinger.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public double Eta( )
		{
			return Eta( Ticks );
		}

		public TimeSpan Span
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return TimeSpan.FromTicks( Ticks ); }
		}

		public TimeSpan EtaSpan
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return TimeSpan.FromTicks( Eta( Ticks ) ); }
		}

		/// <summary>
		/// Determines whether Hail to Schrodinger.
		/// </summary>
		/// <returns>true if Hail to Schrodinger overwise false.</returns>
		public bool IsReady( long ticks, bool clearReady = true )
		{
			var now = DateTime.UtcNow.Ticks;

			var dt = ( now - _lastReadyTimeTicks );
			if ( dt >= ticks )
			{
				if ( clearReady )
					Interlocked.Exchange( ref _lastReadyTimeTicks, now );

				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether Hail to Schrodinger.
		/// </summary>
		/// <returns>true if Hail to Schrodinger overwise false.</returns>
		public bool IsReady( bool clearReady, long now )
		{
			// The caller supplies now, so several checks can share one clock read.
			var dt = ( now - _lastReadyTimeTicks );
			if ( dt >= Ticks )
			{
				if ( clearReady )
					Interlocked.Exchange( ref _lastReadyTimeTicks, now );

				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether Hail to Schrodinger.
		/// </summary>
		/// <returns>true if Hail to Schrodinger overwise false.</returns>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public bool IsReady( bool clearReady )
		{
			return IsReady( Ticks, clearReady );
		}

		/// <summary>
		/// Determines whether Hail to Schrodinger.
		/// </summary>
		/// <returns>true if Hail to Schrodinger overwise false.</returns>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public bool IsReady( )
		{
			return IsReady( Ticks, true );
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public void Reset( bool done = false )
		{
			// A value of 0 makes the next check ready at once; done restarts the period from now.
			Interlocked.Exchange( ref _lastReadyTimeTicks, done ? DateTime.UtcNow.Ticks : 0L );
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
		public void Reset( long ticks, bool done )
		{
			// The new period is set before the start time, so a check that reads both sees the new
			// length with the new start.
			Interlocked.Exchange( ref Ticks, ticks );
			Reset( done );
		}
	}
}
