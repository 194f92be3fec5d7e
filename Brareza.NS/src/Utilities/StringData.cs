using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

using Brareza.Common;

namespace Brareza.NS.Utilities
{
	public class StringData
	{
		private readonly Guid _guid;
		private readonly string _stringRef;
		private readonly string _culture;
		private readonly string _value;

		[SuppressMessage( "Microsoft.ACESec.CATNet.Core.Rules", "ACESEC01", Justification = "We are 100% sure that our code makes redirection impossible." )]
		public StringData(Guid guid, string stringRef, string culture, string currentValue )
		{
			_guid = guid;
			// StringRef is kept lower-cased, so two records that differ only in the case of their
			// reference hold the same StringRef.
			_stringRef = stringRef.ToLower();
			_culture = culture;
			_value = currentValue;
		}

		public Guid Guid { get { return _guid; } }
		public string Culture { get { return _culture; } }
		
		public override bool Equals(object o)
		{
			StringData sd = o as StringData;
			if (sd == null)
				return false;

			// Equality looks at Guid, Culture and Value only. StringRef takes no part, so records
			// with different references but the same other three fields count as equal.
			return ((sd.Guid == Guid) && (sd.Culture == Culture) && (sd.Value == Value)) ? true : false;
		}

		public override int GetHashCode()
		{
			// This combines the same three fields that Equals compares, which keeps equal records
			// on equal hash codes. It throws if Culture or Value is null.
			return HashCodeCombiner.Combine( Guid.GetHashCode(), Culture.GetHashCode(), Value.GetHashCode() );
		}

		[SuppressMessage( "Microsoft.ACESec.CATNet.Core.Rules", "ACESEC08", Justification = "We are 100% sure that our code makes redirection impossible." )]
		public override string ToString()
		{
			return string.Format( "StringData: Guid '{0}' Culture '{1}' Value '{2}'", Guid.ToString("B"), Culture, Value );
		}

		public string StringRef { get { return _stringRef; } }
		public string Value { get { return _value; } }
	}

	/// <summary>
	/// A collection of StringData objects.
	/// </summary>
	[Serializable]
	public class StringDataCollection : IList
	{
		private ArrayList list; 

		/// <summary>
		/// Default constructor
		/// </summary>
		public StringDataCollection()
		{
			list = new ArrayList();
		}

		/// <summary>
		/// Constructor that accepts an array of StringData objects
		/// </summary>
		/// <param name="data">Array of StringData objects</param>
		public StringDataCollection( StringData[] data )
		{
			list = new ArrayList( data );
		}

		/// <summary>
		/// Adds an object to the collection
		/// </summary>
		/// <param name="data">StringData object to add to list</param>
		public int Add(object data)
		{
			// The cast lets only StringData in through the IList members. Any other type throws
			// InvalidCastException, while null passes the cast and is stored.
			return list.Add((StringData)data);
		}

		/// <summary>
		/// Adds an object to the collection
		/// </summary>
		/// <param name="data">StringData object to add to list</param>
		public int Add(StringData data)
		{
			return list.Add(data);
		}
	
		/// <summary>
		/// Remove all objects from the collection.
		/// </summary>
		public void Clear()
		{
			list.Clear();   
		}

		/// <summary>
		/// Check to see if an object is contained in list.
		/// </summary> 
		/// <param name="data">StringData object to check for existence in list</param>
		public bool Contains(object data)
		{
			return list.Contains((StringData)data);
		}

		/// <summary>
		/// Check to see if an object is contained in list.
		/// </summary> 
		/// <param name="data">StringData object to check for existence in list</param>
		public bool Contains(StringData data)
		{
			return list.Contains(data);
		}

		/// <summary>
		/// Returns a shallow copy of the collection.
		/// </summary>
		/// <returns>a new StringDataCollection object</returns>
		public StringDataCollection Copy()
		{
			// This is a shallow copy. The new list holds the same StringData instances, and since
			// those are immutable, sharing them is harmless.
			StringDataCollection copy = new StringDataCollection();

			foreach (StringData item in this )
			{
				copy.Add( item ); 
			}			

			return copy;
		}

		/// <summary>
		/// Copies the collection to an array of the specified length and index.
		/// </summary>
		/// <param name="array">Array to contain copied items</param>
		/// <param name="index">Index at which to start copying</param>
		public void CopyTo(System.Array array, int index)
		{
			list.CopyTo(array, index);
		}

		/// <summary>
		/// Returns the number of objects contained in list.
		/// </summary>
		public int Count { get { return list.Count; } }

		/// <summary>
		/// Override Equals method
		/// </summary>
		/// <param name="obj">Object to check for rough equality</param>
		/// <returns>Whether or not the object is an equal collection</returns>
		public override bool Equals(object obj)
		{
			// The type must match exactly, so a subclass instance never equals a
			// StringDataCollection.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			try
			{
				StringDataCollection castObj = (StringDataCollection)obj;
				// When the counts are equal and every item here is found in the other list, the
				// lists are equal regardless of order. Duplicates are not counted, so [a, a, b]
				// equals [a, b, b].
				if (list.Count != castObj.Count)
				{
					return false;
				}

				foreach (StringData data in list)
				{
					if (!castObj.Contains(data))
					{
						return false;
					}
				}
			}
			catch (InvalidCastException)
			{
				throw new ArgumentException("The specified collection is the wrong type");
			}

			return true;
		}

		/// <summary>
		/// Returns an enumerator that can iterate through the list.
		/// </summary>
		/// <returns>an enumerator object for this collection</returns>
		public IEnumerator GetEnumerator()
		{
			return new StringDataEnumerator( this );
		}

		/// <summary>
		/// XOR does not depend on order, which fits the order-free Equals. A pair of equal items
		/// cancels out, so [a, a] hashes to 0, the same as an empty list.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 0;
			foreach ( StringData o in list )
				hashCode ^= o.GetHashCode();
			return hashCode;
		}

		/// <summary>
		/// Returns the number of objects contained in list.
		/// </summary>
		public int GetLength()
		{
			return list.Count;
		}
		
		/// <summary>
		/// Returns the zero-based index of the specified object in the list
		/// </summary>
		/// <param name="data">The StringData object to find in the list</param>
		/// <returns>the zero-based index of 'data' in the list</returns>
		public int IndexOf(object data)
		{
			return list.IndexOf((StringData)data);
		}

		/// <summary>
		/// Returns the zero-based index of the specified object in the list
		/// </summary>
		/// <param name="data">The StringData object to find in the list</param>
		/// <returns>the zero-based index of 'data' in the list</returns>
		public int IndexOf(StringData data)
		{
			return list.IndexOf(data);
		}

		/// <summary>
		/// Inserts an object into the list, at the specified index.
		/// </summary>
		/// <param name="index">Index at which to insert the object</param>
		/// <param name="data">StringData object to insert</param>
		public void Insert(int index, object data)
		{
			list.Insert(index, (StringData)data);
		}

		/// <summary>
		/// Inserts an object into the list, at the specified index.
		/// </summary>
		/// <param name="index">Index at which to insert the object</param>
		/// <param name="data">StringData object to insert</param>
		public void Insert(int index, StringData data)
		{
			list.Insert(index, data);
		}

		/// <summary>
		/// Returns whether or not the list is a fixed size.
		/// </summary>
		public bool IsFixedSize { get { return list.IsFixedSize; } }

		/// <summary>
		/// Returns whether or not the list is read only.
		/// </summary>
		public bool IsReadOnly { get { return list.IsReadOnly; } }

		/// <summary>
		/// Check to see if the list is a subset of the specified list
		/// </summary>
		/// <param name="target">Destination list of StringData objects</param>
		/// <returns>whether or not the list is a subset of target</returns>
		public bool IsSubsetOf( StringDataCollection target )
		{
			if (target == null)
			{
				return false;
			}

			bool b = true; 
			// An empty list is a subset of any non-null target. A null target always gives false,
			// even when this list is empty.
			foreach ( StringData data in this )
			{
				if ( !target.Contains( data) )
				{
					b = false;
					break; 
				}
			}

			return b;
		}

		/// <summary>
		/// Returns whether or not this list is thread-safe.
		/// </summary>
		public bool IsSynchronized { get { return false; } }

		/// <summary>
		/// Removes a StringData object from the list.
		/// </summary>
		/// <param name="data">Object to remove</param>
		public void Remove(object data)
		{
			list.Remove((StringData)data);
		}

		/// <summary>
		/// Removes a StringData object from the list.
		/// </summary>
		/// <param name="data">Object to remove</param>
		public void Remove(StringData data)
		{
			list.Remove(data);
		}

		/// <summary>
		/// Removes an object from the list.
		/// </summary>
		/// <param name="index">Index of object to remove</param>
		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}

		/// <summary>
		/// Returns an object that can be used to synchronize access to the list.
		/// </summary>
		public object SyncRoot { get { return this; } }

		/// <summary>
		/// Returns the StringData object in the list at the specified index.
		/// </summary>
		public object this[int index]
		{
			get { return list[index]; }
			set 
			{
				list[index] = (StringData)value; 
			}
		}

		/// <summary>
		/// Returns the StringData items as an array.
		/// </summary>
		/// <returns>An array containing all the StringData objects in the list</returns>
		public StringData[] ToArray()
		{
			// The typed ToArray gives a StringData[], which the cast needs. An untyped object[]
			// would fail that cast.
			return (StringData[])list.ToArray(typeof(StringData));
		}
	}

	/// <summary>
	/// The enumerator for the StringDataCollection class.
	/// </summary>
    [Serializable]
	public class StringDataEnumerator : IEnumerator
	{
		private int index;
		private StringDataCollection collection; 

		/// <summary>
		/// Constructor that accepts a collection of objects.
		/// </summary>
		/// <param name="collection">Collection of objects to iterate through</param>
		public StringDataEnumerator(StringDataCollection collection)
		{
			this.collection = collection;
			// The start position is -1, before the first item, so the first MoveNext lands on
			// index 0. Reading Current before that call throws ArgumentOutOfRangeException from
			// the list.
			index = -1; 
		}

		/// <summary>
		/// Returns the object at the current position of the enumerator.
		/// </summary>
		public object Current
		{
			get { return collection[index]; }
		}

		/// <summary>
		/// Increments the enumerator to the next object in the list and returns true if there are 
		/// more objects.
		/// </summary>
		/// <returns>true if there are more objects in the collection, otherwise false</returns>
		public bool MoveNext()
		{
			bool hasNext = false; 

			// The index moves forward only while an item is left. Once at the end it stays on the
			// last item, so Current still returns that item after MoveNext has returned false.
			if ( index < collection.Count - 1 )
			{
				index++;
				hasNext = true; 
			}

			return hasNext; 
		}

		/// <summary>
		/// Resets the enumerator to beginning of the list.
		/// </summary>
		public void Reset()
		{
			index = -1; 
		}
	}
}
