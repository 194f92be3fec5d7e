/*
 * Collection of items keyed by Guid that can be filled with keys alone or with item instances.
 * ContainsKey and ContainsInstance are separate checks, and EnsureLoaded is an explicit step.
 * Keys, Values, an indexer and TryGetValue provide lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;

using UICollections = Brareza.Common.Collections.Generic;

namespace Brareza.NS.Scoping
{
	[ Guid("E70BC189-B63C-467E-8B1E-CC282BDE6F80") ]
	public interface IDelayLoadCollection< T > : ICollection< T >
		where T : IItem
	{
		void Add( Guid key );

		void AddRange( IEnumerable< T > collection );
		
		void AddRange( IEnumerable< Guid > collection );
		
		bool ContainsKey( Guid key );

		bool ContainsInstance( Guid key );

		void EnsureLoaded( );

		UICollections.IReadOnlyCollection< Guid > Keys
		{ get; }
		
		UICollections.IReadOnlyCollection< T > Values
		{ get; }

		T this[ Guid key ]
		{ get; set; }

		bool TryGetValue( Guid key, out T value );
	}
}
