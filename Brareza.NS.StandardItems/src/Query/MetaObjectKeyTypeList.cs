using System;
using System.Collections;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// Holds a collection of MetaObject keys.
	/// </summary>
	[ Serializable ]
	[ Obsolete( "6.0 reporting will be removed at some future date." ) ]
	public class MetaObjectKeyTypeList : IEnumerable
	{
		/// <summary>
		/// Instance field backing the MetaObject key type list.
		/// </summary>
		ArrayList mKeyTypes = null;

		/// <summary>
		/// Internal default constructor.
		/// </summary>
		internal MetaObjectKeyTypeList()
		{
			// Create an array of key types.
			mKeyTypes = new ArrayList();
		}

		/// <summary>
		/// Adds the given key type to the collection.
		/// </summary>
		/// <param name="name">Name of the key type to add.</param>
		/// <returns>
		/// The key type object tied to the given name.
		/// </returns>
		public MetaObjectKeyType Add( string name )
		{
			// Create a key and add it to the list.
			MetaObjectKeyType key = new MetaObjectKeyType( name );
			// Add never checks for an existing name, so duplicates can be stored; the name lookups
			// below then only ever see the first match.
			mKeyTypes.Add( key );

			// Return the new key.
			return key;
		}

		/// <summary>
		/// Clears all key types in the collection.
		/// </summary>
		public void Clear()
		{
			// Clear the list.
			mKeyTypes.Clear();
		}

		/// <summary>
		/// Checks if a key type with the given name exists in the collection.
		/// </summary>
		/// <param name="name">Name of the key type to check.</param>
		/// <returns>True if exists, false otherwise.</returns>
		public bool Contains( string name )
		{
			// Loop through the types.
			bool bReturn = false;
			// A linear scan with an ordinal, case-sensitive string comparison; a null name matches
			// a key whose Name is null.
			foreach ( MetaObjectKeyType key in mKeyTypes )
			{
				if ( key.Name == name )
				{
					// Found it.
					bReturn = true;
					break;
				}
			}

			return bReturn;
		}

		/// <summary>
		/// Gets the index of the key type with the given name.
		/// </summary>
		/// <param name="name">Name of the key type to lookup.</param>
		/// <returns>The index of the key or -1 if not found.</returns>
		public int IndexOf( string name )
		{
			// Lookups compare names exactly, so "Key" and "key" are distinct entries.
			int i = 0;

			// Loop through the cached properties and return the index if found.
			for ( i = 0; i < mKeyTypes.Count; i++ )
			{
				// Is this the one?
				if ( ( (MetaObjectKeyType) mKeyTypes[ i ] ).Name == name )
					return i;
			}

			// Not found.
			return -1;
		}

		/// <summary>
		/// Inserts the given key type to the collection into the specified position.
		/// </summary>
		/// <param name="index">The position to insert the key into.</param>
		/// <param name="name">Name of the key type to add.</param>
		/// <returns>
		/// The key type object tied to the given name.
		/// </returns>
		public MetaObjectKeyType Insert( int index, string name )
		{
			// Create a key and add it to the list.
			MetaObjectKeyType key = new MetaObjectKeyType( name );
			// The index may equal Count to append; any other out-of-range index throws
			// ArgumentOutOfRangeException from ArrayList.
			mKeyTypes.Insert( index, key );

			// Return the new key.
			return key;
		}

		/// <summary>
		/// Removes the given key type from the collection.
		/// </summary>
		/// <param name="name">Name of the key type.</param>
		public void Remove( string name )
		{
			// Only the first key with a matching name is removed; later duplicates stay, and a
			// missing name is silently ignored.
			int i = 0;

			// Loop through the cached properties and remove the key.
			for ( i = 0; i < mKeyTypes.Count; i++ )
			{
				// Is this the one?
				if ( ( (MetaObjectKeyType) mKeyTypes[ i ] ).Name == name )
				{
					// Remove this key.
					mKeyTypes.RemoveAt( i );
					return;
				}
			}
		}

		/// <summary>
		/// Removes the key type at the given index from the collection.
		/// </summary>
		/// <param name="index">Index of the key type to remove.</param>
		public void RemoveAt( int index )
		{
			// Remove the given key.
			mKeyTypes.RemoveAt( index );
		}

		/// <summary>
		/// Indicates whether the collection is of fixed size.
		/// </summary>
		/// <returns>True if fixed size, false otherwise.</returns>
		public bool IsFixedSize
		{
			get
			{
				return ( mKeyTypes.IsFixedSize );
			}
		}

		/// <summary>
		/// Indicates whether the collection is read only.
		/// </summary>
		/// <returns>True if the collection is read only, false otherwise.</returns>
		public bool IsReadOnly
		{
			get
			{
				return ( mKeyTypes.IsReadOnly );
			}
		}

		/// <summary>
		/// Returns the key type from the collection based on the given index.
		/// </summary>
		/// <param name="index">Index of the key type to return.</param>
		/// <value>The key type at the given index.</value>
		public MetaObjectKeyType this[ int index ]
		{
			get
			{
				return (MetaObjectKeyType)mKeyTypes[ index ];
			}
			set
			{
				// The setter stores the value as given, with no null check and no duplicate-name
				// check.
				mKeyTypes[ index ] = value;
			}
		}

		/// <summary>
		/// Gets a key type based on the key name.
		/// </summary>
		/// <value>The key type object based on the key name.</value>
		public MetaObjectKeyType this [ string name ]
		{
			get
			{
				// Look for the given name.
				foreach ( MetaObjectKeyType key in mKeyTypes )
				{
					// Returns the first match by exact name, or null, so callers must check the
					// result before use.
					if ( key.Name == name )
						return key;
				}

				// Nothing found
				return null;
			}
		}

		/// <summary>
		/// Indicates how many keys are in the collection.
		/// </summary>
		/// <returns>The count of key types in the collection.</returns>
		public int Count
		{
			// Count reflects duplicates as separate entries.
			get
			{
				return ( mKeyTypes.Count );
			}
		}

		/// <summary>
		/// Returns an IEnumerator interface supported object for advanced enumeration functions.
		/// </summary>
		/// <returns>An object that implements IEnumerator interface.</returns>
		public IEnumerator GetEnumerator()
		{
			// Return an enumerator.
			return mKeyTypes.GetEnumerator();
		}
	}
}
