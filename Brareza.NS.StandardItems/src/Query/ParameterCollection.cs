/*
 * Keeps query parameters in an ordered, growable list backed by an ArrayList. The typed methods
 * sit next to non-generic IList members, which cast their object arguments and forward to the
 * typed versions. Items can be found or removed by name. Two collections compare equal when their
 * counts match and every item of one is found in the other.
 */
using System;
using System.Collections;

namespace Brareza.NS.StandardItems.Query
{
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]
	public class ParameterCollection : IList
	{
		#region constructor(s)

		public ParameterCollection()
		{
			this.list = new ArrayList();
		}
		
		public ParameterCollection(IQueryParameter[] items)
		{
			this.list = new ArrayList(items);
		}

		#endregion

		#region private members
		
		private ArrayList list;

		#endregion

		#region public methods
		
		/// <summary>
		/// Explicit IList members cast the object to IQueryParameter and forward to the typed
		/// overload, so a value of any other type throws InvalidCastException.
		/// </summary>
		int IList. Add(object item) 
		{ 
			return this.Add((IQueryParameter) item);
		}

		public void Add(ParameterCollection collection)
		{
			// Items are appended in the source collection's enumeration order; a null collection
			// throws NullReferenceException when enumerated.
			foreach (IQueryParameter item in collection)
			{
				this.Add(item);
			}
		}

		public int Add(IQueryParameter item)
		{
			// Returns the zero-based index ArrayList assigned, which equals the count before the
			// add.
			return this.list.Add(item);
		}

		public void Clear()
		{
			this.list.Clear();
		}

		bool IList. Contains(object item) 
		{ 
			return this.Contains((IQueryParameter) item);
		}

		public bool Contains(IQueryParameter item)
		{
			return this.list.Contains(item);
		}

		public ParameterCollection Copy()
		{
			// Shallow copy: the new collection holds the same parameter references, so a change to
			// a parameter object shows through both collections.
			ParameterCollection col = new ParameterCollection();
			foreach (IQueryParameter item in this)
			{
				col.Add(item);
			}
			return col;
		}

		public void CopyTo(Array array, int index)
		{
			this.list.CopyTo(array, index);
		}

		public int Count
		{
			get
			{
				return this.list.Count;
			}
		}

		/// <summary>
		/// The comparison ignores order: [a, b] equals [b, a] because both counts are 2 and
		/// Contains finds each item.
		/// </summary>
		public override bool Equals(object obj)
		{
			// object is null or the object types are not identical
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}

			try
			{
				ParameterCollection col = (ParameterCollection)obj;

				// both collections have the same number of items
				if (this.list.Count != col.Count)
				{
					return false;
				}

				// every item in this list is contained within the specified list
				foreach (IQueryParameter item in this.list)
				{
					if (!col.Contains(item))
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

		public IEnumerator GetEnumerator()
		{
			return new ParameterEnumerator(this);
		}

		public override int GetHashCode()
		{
			int hashCode = 0;
			foreach (IQueryParameter item in this.list)
			{
				// XOR makes the hash independent of order, matching Equals; for example, hashes 5
				// and 3 give 6 whichever comes first, and an empty collection gives 0.
				hashCode = hashCode ^ item.GetHashCode();
			}
			return hashCode;
		}

		public int GetLength()
		{
			return this.list.Count;
		}

		int IList. IndexOf(object item) 
		{ 
			return this.IndexOf((IQueryParameter)item);
		}

		public int IndexOf(IQueryParameter item)
		{
			return this.list.IndexOf(item);
		}

		public int IndexOf(string name)
		{
			// Linear scan using string ==, so names match case-sensitively; returns -1 when
			// nothing matches or the collection is empty.
			foreach (IQueryParameter item in this.list)
			{
				if (name == item.Name)
				{
					return this.IndexOf(item);
				}
			}
			return -1;
		}

		void IList. Insert(int index, object item) 
		{ 
			this.Insert(index, (IQueryParameter) item);
		}

		public void Insert(int index, IQueryParameter item)
		{
			this.list.Insert(index, item);
		}

		public bool IsFixedSize
		{
			get
			{
				return this.list.IsFixedSize;
			}
		}

		public bool IsReadOnly
		{
			get
			{ 
				return this.list.IsReadOnly;
			}
		}

		public bool IsSubsetOf(ParameterCollection target)
		{
			if (target == null)
			{
				return false;
			}

			// An empty collection counts as a subset of any non-null target; the loop stops at the
			// first missing item.
			bool returnValue = true;
			foreach (IQueryParameter item in this)
			{
				if (!target.Contains(item))
				{
					returnValue = false;
					break;
				}
			}
			return returnValue;
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			} 
		}

		void IList. Remove(object item) 
		{ 
			this.Remove((IQueryParameter) item);
		}

		public void Remove(IQueryParameter item)
		{
			this.list.Remove(item);
		}

		public void Remove(string name)
		{
			try
			{
				// An unknown name makes IndexOf return -1, RemoveAt then throws
				// ArgumentOutOfRangeException, and the empty catch turns that into a no-op; only
				// the first match is removed.
				this.list.RemoveAt(this.IndexOf(name));
			}
			catch {}
		}

		public void RemoveAt(int index)
		{
			this.list.RemoveAt(index);
		}

		public object SyncRoot
		{
			get
			{ 
				// The collection itself serves as the lock object for callers that synchronize
				// externally.
				return this;
			}
		}

		object IList. this[int index] 
		{
			get
			{
				return this[index];
			}
			set
			{
				this[index] = (IQueryParameter)value;
			}
		}

		public IQueryParameter this[int index]
		{
			get
			{
				return (IQueryParameter)this.list[index];
			}
			set
			{
				this.list[index] = value;
			}
		}

		public IQueryParameter[] ToArray()
		{
			// ToArray(Type) builds an array typed as IQueryParameter, so the cast succeeds; an
			// empty collection yields an empty array.
			return (IQueryParameter[]) this.list.ToArray(typeof(IQueryParameter));
		}

		#endregion
	}
}
