/*
 * Keeps a short sliding window of recent samples and reduces it to one figure per new sample: a
 * peak for IntPeakCalc and an arithmetic mean for the int, long and double variants. NextSample
 * drops the oldest entry once the window is full, puts the new one at the front and stores the
 * recomputed figure in Value. IntPeakCalc and SamplingSpeedCalc gather raw input between calls to
 * Next and feed a sample only once their interval in ticks has passed, so Value changes at most
 * once per interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brareza.LogViewer.Constructs
{
	public abstract class AverageCalcBase<T> where T : struct
	{
		// Usage: Speed = Current/Empired
		// Current: accumulated count since last sampling time
		// Empired: seconds since last sampling time

		public readonly int				SampleCount;
		/// <summary>
		/// Last figure computed by Average during NextSample; subclasses read it as their current
		/// result.
		/// </summary>
		public T						Value;
		/// <summary>
		/// Newest first: index 0 is the latest sample and the last index the oldest.
		/// </summary>
		public readonly List<T>			Samples;

		protected AverageCalcBase( int sampleCount )
		{
			// The window size is clamped to 2..10, so 1 becomes 2 and 25 becomes 10.
			SampleCount	= Math.Max( 2, Math.Min( sampleCount, 10 ) );
			Samples		= new List<T>( SampleCount );
		}

		protected abstract T Average();
		public T NextSample( T value )
		{
			// Locking the list makes the remove, insert and recompute one step for concurrent
			// NextSample callers.
			lock ( Samples )
			{
				// With a window of 4 holding [9, 7, 5, 3], a new 8 removes 3 and leaves [8, 9, 7,
				// 5].
				if ( Samples.Count >= SampleCount )
					Samples.RemoveAt( Samples.Count - 1 );

				Samples.Insert( 0, value );
				return Value = Average( );
			}
		}
	}

	/// <summary>
	/// Tracks the largest value seen in each interval of SampleTicks and reports the maximum of
	/// those interval peaks across the window.
	/// </summary>
	public class IntPeakCalc : AverageCalcBase<int>
	{
		public readonly long SampleTicks;
		public long StartTicks = DateTime.UtcNow.Ticks;
		int _max;

		public IntPeakCalc( int sampleSeconds, int sampleCount )
			: base( sampleCount )
		{
			// Intervals shorter than one second are raised to one second; the default constructor
			// uses 5 seconds and 4 samples.
			SampleTicks	= Math.Max( 1, sampleSeconds ) * TimeSpan.TicksPerSecond;
		}

		public IntPeakCalc( )
			: this( 5, 4 )
		{ }

		public int Max
		{
			// Once any sample exists, the getter returns the windowed peak in Value instead of the
			// running maximum of the open interval.
			get { return Samples.Count > 0 ? Value : _max; }
			set
			{
				// The setter only raises the running maximum, so assigning a smaller value has no
				// effect.
				if ( value > _max )
					_max = value;
			}
		}

		protected override int Average( )
		{
			return Samples.Max( );
		}

		/// <summary>
		/// When at least SampleTicks have passed since StartTicks, the interval closes: its peak
		/// becomes a sample, the interval restarts at now and the running maximum drops to zero.
		/// </summary>
		public void Next( int value, long now )
		{
			Max		= value;
			var dt	= now - StartTicks;
			if ( dt >= SampleTicks )
			{
				NextSample( _max );
				StartTicks	= now;
				_max		= 0;
			}
		}

		public override string ToString( )
		{
			var sb = new StringBuilder( 32 + ( Samples.Count + 1 ) * 8 );
			sb.Append( Value.ToString( "N00" ) + " [" );
			for ( var i = 0; i < Samples.Count; i++ )
			{
				if ( i > 0 )
					sb.Append( " | " );
				sb.Append( Samples[ i ].ToString( "N00" ) );
			}
			sb.Append( "]" );
			return sb.ToString( );
		}
	}

	public class IntAverageCalc : AverageCalcBase<int>
	{
		public IntAverageCalc( int sampleCount )
			: base( sampleCount )
		{ }

		protected override int Average( )
		{
			// Integer division truncates, so samples 3 and 4 average to 3; an empty window gives
			// 0.
			return Samples.Count <= 0 ? 0 : Samples.Sum( ) / Samples.Count;
		}

		public override string ToString( )
		{
			var sb = new StringBuilder( 32 + ( Samples.Count + 1 ) * 8 );
			sb.Append( Value.ToString( "N" ) + " [" );
			for ( var i = 0; i < Samples.Count; i++ )
			{
				if ( i > 0 )
					sb.Append( " | " );
				sb.Append( Samples[ i ].ToString( "N" ) );
			}
			sb.Append( "]" );
			return sb.ToString( );
		}
	}

	public class LongAverageCalc : AverageCalcBase<long>
	{
		public LongAverageCalc( int sampleCount )
			: base( sampleCount )
		{ }

		protected override long Average( )
		{
			return Samples.Count <= 0 ? 0 : Samples.Sum( ) / Samples.Count;
		}

		public override string ToString( )
		{
			var sb = new StringBuilder( 32 + ( Samples.Count + 1 ) * 8 );
			sb.Append( Value.ToString( "N" ) + " [" );
			for ( var i = 0; i < Samples.Count; i++ )
			{
				if ( i > 0 )
					sb.Append( " | " );
				sb.Append( Samples[ i ].ToString( "N" ) );
			}
			sb.Append( "]" );
			return sb.ToString( );
		}
	}

	public class DoubleAverageCalc : AverageCalcBase<double>
	{
		public DoubleAverageCalc( int sampleCount )
			: base( sampleCount )
		{ }

		protected override double Average( )
		{
			return Samples.Count <= 0 ? 0 : Samples.Sum( ) / Samples.Count;
		}

		public override string ToString( )
		{
			var sb = new StringBuilder( 32 + ( Samples.Count + 1 ) * 8 );
			sb.Append( Value.ToString( "N" ) + " [" );
			for ( var i = 0; i < Samples.Count; i++ )
			{
				if ( i > 0 )
					sb.Append( " | " );
				sb.Append( Samples[ i ].ToString( "N" ) );
			}
			sb.Append( "]" );
			return sb.ToString( );
		}
	}

	/// <summary>
	/// Turns increments into a rate per second: Current accumulates since the interval start, Total
	/// since creation or Reset, and each closed interval adds Current divided by its elapsed
	/// seconds to the averaged window.
	/// </summary>
	public class SamplingSpeedCalc : DoubleAverageCalc
	{
		public long		SampleTicks;
		public long		StartTicks;
		public long		UtcNowTicks;

		public long		Total;
		public long		Current;

		public SamplingSpeedCalc( double sampleSeconds, int sampleCount )
			: base( sampleCount )
		{
			// The interval has a floor of half a second, so 0.2 seconds becomes 5,000,000 ticks.
			SampleTicks = Math.Max( (long)( sampleSeconds * TimeSpan.TicksPerSecond ), TimeSpan.TicksPerSecond / 2 );
		}

		public SamplingSpeedCalc( )
			: this( 5, 4 )
		{ }

		public double LastSpeed
		{
			get { return Value; }
		}

		public double Speed
		{
			get
			{
				// Before any sample exists, reading Speed calls Next with no increment at the
				// current time, which either starts the first interval or returns the provisional
				// rate.
				if ( LastSpeed <= 0 && Samples.Count <= 0 )
				{
					lock ( this )
					{
						var now = DateTime.UtcNow;
						return Next( 0, now.Ticks );
					}
				}

				return LastSpeed;
			}
		}

		public double Next( long inc, long nowTicks )
		{
			Current		+= inc;
			Total		+= inc;
			UtcNowTicks	= nowTicks;
			// The first call only anchors StartTicks and reports 0; its increment still counts
			// toward Current and Total.
			if ( StartTicks == 0 )
			{
				StartTicks = nowTicks;
				return 0d;
			}

			var dt = nowTicks - StartTicks;
			// Before the first non-zero average, an open interval returns its provisional rate
			// without storing it.
			if ( dt >= SampleTicks )
			{
				// Example: 300 items over 5 seconds (50,000,000 ticks) gives 300 * 10,000,000 /
				// 50,000,000 = 60 per second.
				NextSample( 1.0 * Current * TimeSpan.TicksPerSecond / dt );
				StartTicks	= nowTicks;
				Current		= 0;
			}
			else if ( LastSpeed <= 0 && dt != 0 )
				return 1.0 * Current * TimeSpan.TicksPerSecond / dt;
			return Value;
		}

		public override string ToString( )
		{
			// Appends the span the stored samples cover, so 4 samples of 5 seconds shows 00:00:20.
			return base.ToString( ) + " [" + TimeSpan.FromTicks( SampleTicks * Samples.Count ) + "]";
		}

		public void Reset( )
		{
			lock ( this )
			{
				Samples.Clear( );
				// StartTicks is set to now rather than zero, so the next Next call measures from
				// here instead of only anchoring.
				StartTicks = UtcNowTicks = DateTime.UtcNow.Ticks;
				Value = Current = Total = 0;
			}
		}
	}
}
