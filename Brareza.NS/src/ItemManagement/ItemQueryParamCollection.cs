using System;
using System.Collections;

using Brareza.NS.Exceptions;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Encapsulates a collection of Brareza NS item query parameters.
	/// </summary>
	[Serializable]
	public class ItemQueryParamCollection : IList
	{
		#region Private Members
		private ArrayList	list;
		#endregion

		#region Public Constructors
		/// <summary>
		/// Constructs a new item query parameter collection.
		/// </summary>
		public ItemQueryParamCollection()
		{
			// Initialize the list that will store the
			// parameters in the collection
			list = new ArrayList();
		}
		#endregion

		#region Operator Overrides
		/// <summary>
		/// Determines whether the specified object
		/// is equal to the Brareza item query parameter collection.
		/// </summary>
		/// <param name="obj">The object to test.</param>
		/// <returns>
		/// Boolean value indicating whether the specified object
		/// is equal to the Brareza item query parameter collection.
		/// </returns> 
		public override bool Equals( object obj )
		{
			// Equality ignores order: the counts must match and each parameter must be found in
			// the target. Parameters are matched with ItemQueryParam's own Equals.
			if(obj == null || GetType() != obj.GetType())
			{
				return (false);
			}

			try
			{
				// Convert the specified object to a Brareza item query parameter
				// collection and check the properties of the object
				ItemQueryParamCollection target = (ItemQueryParamCollection)obj;

				if( list.Count != target.Count )
				{
					return (false);
				}

				foreach( ItemQueryParam parameter in list )
				{
					if( !target.Contains( parameter ) )
					{
						return (false);
					}
				}
			}
			catch( InvalidCastException )
			{
				throw new ArgumentException( "The specified collection is the wrong type" );
			}

			return (true);
		}

		/// <summary>
		/// Gets a hash code for the Brareza item query parameter collection.
		/// </summary>
		/// <returns>A hash code for the Brareza item query parameter collection.</returns>
		public override int GetHashCode()
		{
			// XOR makes the hash independent of order, in step with Equals. Note that two equal
			// hashes cancel, so a collection holding the same parameter twice hashes to 0.
			int hash = 0;

			foreach( ItemQueryParam parameter in list )
			{
				hash ^= parameter.GetHashCode();
			}

			return (hash);
		}
		#endregion

		#region IList Members
		/// <summary>
		/// Adds an item query parameter to the collection.
		/// </summary>
		/// <param name="parameter">The item query parameter to add.</param>
		/// <returns>
		/// The index at which the item query parameter has been added.
		/// </returns>
		public int Add(object parameter)
		{
			// Add the specified parameter to the list and return the index
			return ( list.Add( (ItemQueryParam)parameter ) );
		}

		/// <summary>
		/// Adds an item query parameter to the collection.
		/// </summary>
		/// <param name="parameter">The item query parameter to add.</param>
		/// <returns>
		/// The index at which the item query parameter has been added.
		/// </returns>
		public int Add( ItemQueryParam parameter )
		{
			// Add the specified parameter to the list and return the index
			return ( list.Add( parameter ) );
		}

		/// <summary>
		/// Gets the number of parameters in the collection.
		/// </summary>
		public int Count
		{
			get { return( list.Count ); }
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		public void Clear()
		{
			// Clear the list
			list.Clear();
		}

		/// <summary>
		/// Determines whether a item query parameter is in the collection.
		/// </summary>
		/// <param name="parameter">The item query parameter to locate in the collection.
		/// </param>
		/// <returns>
		/// Boolean value indicating whether the item query parameter is in the collection.
		/// </returns>
		public bool Contains(object parameter)
		{
			// Determine whether the (object) parameter is in the list
			return ( list.Contains( (ItemQueryParam)parameter ) );
		}

		/// <summary>
		/// Determines whether a item query parameter is in the collection.
		/// </summary>
		/// <param name="parameter">The item query parameter to locate in the collection.
		/// </param>
		/// <returns>
		/// Boolean value indicating whether the item query parameter is in the collection.
		/// </returns>
		public bool Contains( ItemQueryParam parameter )
		{
			// Determine whether the (ItemQueryParam) parameter is in the list
			return ( list.Contains( parameter ) );
		}

		/// <summary>
		/// Gets a item query parameter collection that is a copy
		/// of the instance item query parameter collection.
		/// </summary>
		/// <returns>
		/// A copy of instance item query parameter collection.
		/// </returns>
		public ItemQueryParamCollection Copy()
		{
			// Create a new item query parameter collection object to store the
			// item query parameters of the old collection
			ItemQueryParamCollection copy = new ItemQueryParamCollection();

			// This is a shallow copy, so both collections share the same ItemQueryParam instances.
			foreach( ItemQueryParam parameter in this )
			{
				// Add the parameter to the copy list
				copy.Add( parameter );
			}

			return (copy);
		}

		/// <summary>
		/// Returns an enumerator that can be used to
		/// iterate through the item query parameter collection.
		/// </summary>
		/// <returns>
		/// An IEnumerator for the entire item query parameter collection.
		/// </returns>
		public IEnumerator GetEnumerator()
		{
			// Return an item query parameter enumerator for the collection
			return ( new ItemQueryParamEnumerator( this ) );
		}

		/// <summary>
		/// Gets the number of item query parameters in the collection.
		/// </summary>
		/// <returns>
		/// The number of item query parameters in the collection.
		/// </returns>
		public int GetLength()
		{
			// Return the number of item query parameters in the collection
			return ( list.Count );
		}

		/// <summary>
		/// Searches for the specified item query parameter and returns the
		/// zero-based index of the first occurrence within the
		/// entire item query parameter collection.
		/// </summary>
		/// <param name="parameter">
		/// The item query parameter to locate in the collection.
		/// </param>
		/// <returns> 
		/// The zero-based index of the first occurrence of parameter
		/// within the entire collection, if found; otherwise, –1.
		/// </returns>
		public int IndexOf(object parameter)
		{
			// Return the index or –1 of the (object) parameter
			return ( list.IndexOf( (ItemQueryParam)parameter ) );
		}

		/// <summary>
		/// Searches for the specified item query parameter and returns the
		/// zero-based index of the first occurrence within the
		/// entire item query parameter collection.
		/// </summary>
		/// <param name="parameter">
		/// The item query parameter to locate in the collection.
		/// </param>
		/// <returns> 
		/// The zero-based index of the first occurrence of parameter
		/// within the entire collection, if found; otherwise, –1.
		/// </returns>
		public int IndexOf( ItemQueryParam parameter )
		{
			// Return the index or –1 of the (ItemQueryParam) parameter
			return ( list.IndexOf( parameter ) );
		}

		/// <summary>
		/// Inserts an item query parameter into the collection
		/// at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which parameter
		/// should be inserted.</param>
		/// <param name="parameter">The item query parameter to insert.</param>
		public void Insert(int index, object parameter)
		{
			// Insert the specified object parameter at the given
			// index into the collection
			list.Insert( index, (ItemQueryParam)parameter );
		}

		/// <summary>
		/// Inserts an item query parameter into the collection
		/// at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which parameter
		/// should be inserted.</param>
		/// <param name="parameter">The item query parameter to insert.</param>
		public void Insert( int index, ItemQueryParam parameter )
		{
			// Insert the specified ItemQueryParam paramater at the given
			// index into the collection
			list.Insert( index, parameter );
		}

		/// <summary>
		/// Gets a value indicating whether the collection
		/// has a fixed size.
		/// </summary>
		/// <returns>
		/// Boolean value indicating whether the item query parameter
		/// collection has a fixed size.
		/// </returns>
		public bool IsFixedSize
		{
			get { return( list.IsFixedSize ); }
		}

		/// <summary>
		/// Gets a value indicating whether the collection is read-only.
		/// </summary>
		/// <returns>
		/// Boolean value indicating whether the item query parameter
		/// collection is read-only.
		/// </returns>
		public bool IsReadOnly
		{
			get { return( list.IsReadOnly ); }
		}

		/// <summary>
		/// Determines whether the instance item query parameter collection
		/// is a subset of the specified item query parameter collection.
		/// </summary>
		/// <param name="target">The item query parameter collection to
		/// compare to the instance item query parameter collection.</param>
		/// <returns>
		/// Boolean value indicating whether the instance item query
		/// parameter collection is a subset of the specified item query
		/// parameter collection.
		/// </returns>
		public bool IsSubsetOf( ItemQueryParamCollection target )
		{
			// A null target is never a superset. An empty collection counts as a subset of any
			// non-null target.
			if( target == null )
			{
				return (false);
			}

			// Assume that the instance item query parameter collection
			// is a subset of the specified item query parameter collection
			bool subset = true;

			foreach( ItemQueryParam parameter in this )
			{
				if( !target.Contains( parameter ) )
				{
					subset = false;
					break;
				}
			}

			return ( subset );
		}

		/// <summary>
		/// Gets a value indicating whether access to the
		/// item query parameter collection is synchronized (thread-safe).
		/// </summary>
		/// <returns>
		/// Boolean value indicating whether access to the collection
		/// is synchronized (thread-safe).
		/// </returns> 
		public bool IsSynchronized
		{
			// This is not supported
			get { return( false ); }
		}

		/// <summary>
		/// Removes the first occurrence of an item query parameter from the collection.
		/// </summary>
		/// <param name="parameter">The item query parameter to remove from the collection.
		/// </param>
		public void Remove(object parameter)
		{
			// Remove the (object) parameter from the list
			list.Remove( (ItemQueryParam)parameter );
		}

		/// <summary>
		/// Removes the first occurrence of an item query parameter from the collection.
		/// </summary>
		/// <param name="parameter">The item query parameter to remove from the collection.
		/// </param>
		public void Remove( ItemQueryParam parameter )
		{
			// Remove the (ItemQueryParam) parameter from the list
			list.Remove( parameter );
		}

		/// <summary>
		/// Removes the item object at the specified index from the collection.
		/// </summary>
		/// <param name="index">The zero-based index of the item query parameter
		/// to remove from the collection.</param>
		public void RemoveAt(int index)
		{
			// Remove the item at the specified index
			list.RemoveAt( index );
		}

		/// <summary>
		/// Gets an object that can be used to synchronize access to the collection.
		/// </summary>
		public object SyncRoot
		{
			// Locking goes through the collection itself and not through the inner list.
			get { return this; }
		}

		/// <summary>
		/// Gets or sets an item query parameter at the specified index
		/// of the item query parameter collection.
		/// </summary>
		public object this[int index]
		{
			// Get and set the item query parameter at the specified index
			get
			{
				return (list[index]);
			}
			// The setter casts the value, so assigning anything other than an ItemQueryParam
			// throws InvalidCastException; a null value passes the cast.
			set
			{
				// Insert the (ItemQueryParam) value at the specified index
				list[index] = (ItemQueryParam)value;
			}
		}
		#endregion

		#region ICollection Members
		/// <summary>
		/// Copies the collection to a compatible one-dimensional array,
		/// starting at the specified index of the target array.
		/// </summary>
		/// <param name="array">
		/// The one-dimensional array that is the destination
		/// of the elements copied from the collection.
		/// </param>
		/// <param name="index">
		/// The zero-based index in array at which copying begins.
		/// </param>
		public void CopyTo(Array array, int index)
		{
			list.CopyTo( array, index );
		}
		#endregion
	}
}
