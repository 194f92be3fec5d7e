using System;
using System.Collections;

namespace Brareza.TaskManagement.UI
{
	/// <summary>
	/// Summary description for DateTimeCollection.
	/// </summary>
	[Serializable()]
	public class DateTimeCollection : CollectionBase
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public DateTimeCollection()
		{
		}

		/// <summary>
		/// Add a val into the collection
		/// </summary>
		/// <returns>number of val in the collection.</returns>
		public int Add( DateTime val )
		{
			// Returns the zero-based position of the new entry, not the count. Calls on InnerList
			// skip CollectionBase's OnInsert and OnValidate hooks.
			return InnerList.Add( val );;
		}

		/// <summary>
		/// Add a collection into the collection
		/// </summary>
		public void AddRange(DateTimeCollection val)
		{
			// Appends val's entries in their current order; a null val throws.
			InnerList.AddRange(val);
		}

        /// <summary>
        /// Insert a val in certain index
        /// </summary>
		public void Insert(int index, DateTime val)
		{
			InnerList.Insert(index, val);
		}

        /// <summary>
        /// Remove the given val
        /// </summary>
		public void Remove( DateTime val )
		{
			// Does nothing if no equal value is found; only the first match is removed.
			InnerList.Remove( val );
		}

        /// <summary>
        /// Whether the list contains certain val
        /// </summary>
		public bool Contains( DateTime val )
		{
			return ( InnerList.Contains( val ) );
		}

        /// <summary>
        /// the index of certain val in the list
        /// </summary>
		public int IndexOf( DateTime val )
		{
			// Returns -1 when absent; DateTime equality compares ticks only, so Kind is ignored.
			return InnerList.IndexOf( val );
		}

		public bool IsReadOnly
		{
            get 
			{
				return( List.IsReadOnly );
			}
		}

        public DateTime this[int index]
		{
			get
			{
                // Entries are stored boxed, so this unboxing cast fails if a non-DateTime ever
                // reaches the list.
                return ((DateTime)InnerList[index]);
			}
			set
			{
				InnerList[index] = value;
			}
		}

        /// <summary>
        /// Sort it
        /// </summary>
		public void Sort()
		{
			// Uses DateTime's own comparison, giving earliest-first order.
			InnerList.Sort();
		}

		/// <summary>
		/// Sort it with the IComparer
		/// </summary>
		public void Sort(IComparer comparer)
		{
			InnerList.Sort(comparer);
		}

		public bool IsFixedSize
		{
			get
			{
				return InnerList.IsFixedSize;
			}
		}

		public void CopyTo(Array array, int index)
		{
			InnerList.CopyTo(array, index);
		}


		public bool IsSynchronized
		{
			get
			{
				return InnerList.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return InnerList.SyncRoot;
			}
		}
	}
}
