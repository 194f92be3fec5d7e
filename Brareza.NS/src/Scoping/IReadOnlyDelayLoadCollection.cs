/*
 * Read-only counterpart of IDelayLoadCollection with the same key checks, EnsureLoaded, Keys,
 * Values and lookups. It has a get-only indexer and no Add methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;
using UICollections = Brareza.Common.Collections.Generic;

namespace Brareza.NS.Scoping
{
	[ Guid("723D4F25-5C63-48C8-BDD3-DB93C307FE1E") ]
	public interface IReadOnlyDelayLoadCollection< T > : UICollections.IReadOnlyCollection< T >
		where T : IItem
	{
		bool ContainsKey( Guid key );

		bool ContainsInstance( Guid key );

		void EnsureLoaded( );

		UICollections.IReadOnlyCollection< Guid > Keys
		{ get; }
		
		UICollections.IReadOnlyCollection< T > Values
		{ get; }

		T this[ Guid key ]
		{ get; }

		bool TryGetValue( Guid key, out T value );
	}
}
