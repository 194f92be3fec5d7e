/*
 * Stores LogData entries in parallel arrays of keys (each entry's DataHash) and values, sorted by
 * _comparer and read back to front: public index i maps to array slot size - i - 1. Add and
 * SilentAdd place items by binary search and reject one the comparer finds equal. SilentAppend
 * marks the container unsorted, after which items are appended without searching until Resort()
 * runs a full sort. Resort(false) only reverses both arrays when the comparer's direction has
 * changed, and _version increases on each mutation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Brareza.LogViewer.Constructs
{
	/// <summary>
	/// Represents a collection of key/value pairs with the minimum overhead.
	/// </summary>
	[ Serializable ]
	[ DebuggerDisplay( "Count = {Count}" ) ]
	[ ComVisible( false ) ]
	public class SortedLogDataContainer
	{
		private static readonly Guid[] EmptyKeys = new Guid[ 0 ];
		private static readonly LogData[] EmptyValues = new LogData[ 0 ];

		private Guid[] _keys;
		private LogData[] _values;
		private int _size;
		private long _version;
		/// <summary>
		/// Set by SilentAppend and cleared by Resort(); while it is set, Add and SilentAdd append
		/// without searching or rejecting equal items.
		/// </summary>
		private volatile bool _unsorted;

		/// <summary>
		/// The direction the arrays were last arranged for; Resort(false) compares it with the
		/// comparer's current direction to decide whether to reverse.
		/// </summary>
		private ListSortDirection _currentSortDirection = ListSortDirection.Descending;
		private SortDirectionComparer<LogData> _outer;
		private IComparer<LogData> _comparer;
		public SortedLogDataContainer( int capacity )
		{
			// Capacity is never below 16.
			capacity	= Math.Max( 16, capacity );
			_keys		= new Guid[ capacity ];
			_values		= new LogData[ capacity ];

			Comparer = new SortDirectionComparer<LogData>( );
			_currentSortDirection = Comparer.SortDirection;
		}

		public int Capacity
		{
			get { return _keys.Length; }
			set { InternalSetCapacity( value, true ); }
		}

		public SortDirectionComparer<LogData> Comparer
		{
			get { return _outer; }
			set
			{
				_outer		= value;
				// Searches and sorts use this wrapper built from the assigned comparer, never the
				// assigned comparer itself.
				_comparer	= new ReverseComparer<LogData>( value );
			}
		}

		public int Count
		{
			get { return _size; }
		}

		public bool Add( LogData value )
		{
			if ( _unsorted )
				return Append( value );

			// A non-negative index means an equal item exists, so nothing is added; otherwise
			// ~index is the slot that keeps the array sorted.
			var index = _unsorted ? Array.LastIndexOf( _keys, value.DataHash, _size - 1, _size ) : Array.BinarySearch( _values, 0, _size, value, _comparer );
			if ( index >= 0 )
				return false;

			if ( !_unsorted )
				return Insert( ~index, value );

			return Append( value );
		}

		public void Clear( )
		{
			_version++;
			// Only used slots are cleared, so the arrays keep their length but drop their
			// references.
			Array.Clear( _keys, 0, _size );
			Array.Clear( _values, 0, _size );
			_size = 0;
		}

		public bool ContainsKey( Guid key )
		{
			return IndexOf( key ) >= 0;
		}

		public bool SilentAdd( LogData value )
		{
			if ( _unsorted )
				return Append( value );

			var index = Array.BinarySearch( _values, 0, _size, value, _comparer );
			if ( index >= 0 )
				return false;

			if ( !_unsorted )
				return Insert( ~index, value );

			return Append( value );
		}

		public void Clear( int capacity )
		{
			_version++;
			capacity = Math.Max( 16, capacity );
			// Unlike Clear(), this replaces the arrays, so capacity becomes max(16, capacity) even
			// if that is smaller.
			_keys = new Guid[ capacity ];
			_values = new LogData[ capacity ];
			_size = 0;
		}

		public bool SilentAppend( LogData value )
		{
			_unsorted = true; // if SilentAppend is called the order of items is already broken

			return Add( value );
		}

		public int IndexOf( Guid key )
		{
			// Searching from the end finds the last slot holding the key, which is the smallest
			// public index; with size 5, slot 4 maps to 0.
			var index = _size > 0 ? Array.LastIndexOf( _keys, key, _size - 1, _size ) : -1;
			if ( index >= 0 )
				return _size - index - 1;

			return -1;
		}

		public int IndexOf( LogData value )
		{
			if ( value == null || _size <= 0 )
				return -1;
			
			// In sorted mode the match is by comparer equality rather than by key, so an entry
			// that only compares equal can be returned.
			var index = _unsorted ? Array.LastIndexOf( _keys, value.DataHash, _size - 1, _size ) : Array.BinarySearch( _values, 0, _size, value, _comparer );
			if ( index >= 0 )
				return _size - index - 1;

			return -1;
		}

		public bool RemoveAt( int index )
		{
			if ( _size <= 0 )
				return false;

			// With size 5, public index 1 becomes slot 3, and every slot after it shifts left by
			// one.
			index = _size - index - 1;

			_size--;
			if ( index < _size )
			{
				Array.Copy( _keys, index + 1, _keys, index, _size - index );
				Array.Copy( _values, index + 1, _values, index, _size - index );
			}

			// The freed slot is cleared so the array no longer holds the removed LogData.
			_keys[ _size ] = Guid.Empty;
			_values[ _size ] = null;
			_version++;
			return true;
		}

		public virtual void Resort( bool force )
		{
			Comparer.Resort( );

			if ( force )
			{
				_currentSortDirection = _outer.SortDirection;

				// Values and keys are sorted together, so each key stays beside its value.
				Array.Sort( _values, _keys, 0, _size, _comparer );
			}
			else if ( _currentSortDirection != _outer.SortDirection )
			{
				_currentSortDirection = _outer.SortDirection;

				// When only the direction changed, the arrays are already ordered, and reversing
				// them takes the place of a full sort.
				Array.Reverse( _keys, 0, _size );
				Array.Reverse( _values, 0, _size );
			}
		}

		public virtual void Resort( )
		{
			// A full sort runs if the comparer requests one or items were appended unsorted; both
			// flags are cleared before sorting.
			var force			= _outer.ResortRequired || _unsorted;
			_outer.ResortRequired	= false;
			_unsorted				= false;

			Resort( force );
		}

		public void TrimExcess( )
		{
			var threshold = (int)( _keys.Length * .9 );
			if ( _size < threshold )
				Capacity = _size;
		}

		internal IEnumerable<Guid> GetHashes( )
		{
			// Yields hashes in array order, which is the reverse of public index order.
			for ( var i = 0; i < _size; i++ )
				yield return _values[ i ].DataHash;
		}

		private bool Insert( int index, LogData value )
		{
			if ( _size >= _keys.Length )
				EnsureCapacity( _size + 1 );

			if ( index < _size )
			{
				Array.Copy( _keys, index, _keys, index + 1, _size - index );
				Array.Copy( _values, index, _values, index + 1, _size - index );
			}
			_keys[ index ] = value.DataHash;
			_values[ index ] = value;
			_size++;
			_version++;
			return true;
		}

		private bool Append( LogData value )
		{
			if ( _size >= _keys.Length )
				EnsureCapacity( _size + 1 );

			_keys[ _size ] = value.DataHash;
			_values[ _size ] = value;
			_size++;
			_version++;
			return true;
		}

		private void InternalSetCapacity( int value, bool updateVersion )
		{
			if ( value <= _keys.Length )
				return;

			if ( value < _size )
				throw new ArgumentOutOfRangeException( "value", "Too small capacity" );

			if ( value > 0 )
			{
				Array.Resize( ref _keys, value );
				Array.Resize( ref _values, value );
			}
			else
			{
				_keys	= EmptyKeys;
				_values	= EmptyValues;
			}

			if ( updateVersion )
				_version++;
		}

		public void EnsureCapacity( int min )
		{
			var num = _keys.Length;
			if ( num >= min )
				return;

			// Growth doubles the array or jumps straight to min: 16 slots needing 40 become 40,
			// and needing 20 become 32.
			num = num == 0 ? 16 : num * 2;
			if ( num < min )
				num = min;

			InternalSetCapacity( num, false );
		}

		public Guid GetKey( int index )
		{
			if ( index < 0 || index >= _size )
				return Guid.Empty;

			index = _size - index - 1;
			return _keys[ index ];
		}

		// sorted by LogData
		public LogData GetValue( int index )
		{
			if ( index < 0 || index >= _size )
				return null;

			index = _size - index - 1;
			return _values[ index ];
		}

		public Guid PeekKey( int index )
		{
			if ( index < 0 || index >= _size )
				return Guid.Empty;

			index = _size - index - 1;
			return _keys[ index ];
		}

		public void Copy( Guid[ ] ar, int index, int count )
		{
			// Copies count items starting at the public index, walking the arrays backwards; index
			// + count must stay within Count and ar must hold count items.
			index = _size - index - 1;
			
			for ( var i = 0; i < count; i++ )
				ar[ i ] = _keys[ index - i ];
		}

		public void Copy( LogData[ ] ar, int index, int count )
		{
			index = _size - index - 1;
			
			for ( var i = 0; i < count; i++ )
				ar[ i ] = _values[ index - i ];
		}

		/// <summary>
		/// Minimum linear advance
		/// </summary>
		public int AdviceCapacity( int neededAmount, int addFactor )
		{
			if ( neededAmount < _keys.Length )
				return _keys.Length;

			// Rounds up to a multiple of addFactor: 1000 needed with factor 256 gives 1024, while
			// any amount below the current length returns that length.
			return ( neededAmount + ( addFactor - 1 ) ) / addFactor * addFactor;
		}
	}
}
