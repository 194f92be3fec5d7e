using System;
using System.Collections;

using Brareza.NS.Exceptions;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.Query
{
	/// <summary>
	/// An ArrayList wrapper typed to ViewArray. Only the indexer rejects null; Add and Insert do
	/// not check for it.
	/// </summary>
	[Serializable]
	[Obsolete("6.0 reporting will be removed at some future date.")]	
	public class ReportViewArrayArray 
	{
		/// <summary>
		/// Inner list of ViewArray
		/// </summary>
		protected System.Collections.ArrayList viewarrays;

		/// <summary>
		/// Stores the active ViewArray index
		/// </summary>
		private int activeViewIndex = 0;

        /// <summary>
        /// Instantiates a new ReportViewArrayArray
        /// </summary>
        public ReportViewArrayArray()
        {
            viewarrays = new System.Collections.ArrayList();
        }

		/// <summary>
		/// Adds a ViewArray to the current store
		/// </summary>
		public void Add(ViewArray viewarray)
		{
			viewarrays.Add(viewarray);
		}

		/// <summary>
		/// Adds all ViewArrays of another ReportViewArrayArray to the current store
		/// </summary>
		public void Add(ReportViewArrayArray reportviewarray)
		{
			// This copies the references, not the ViewArrays, so both stores then share the same
			// objects.
			viewarrays.AddRange(reportviewarray.viewarrays);
		}

		/// <summary>
		/// Inserts a ViewArray at the given index.
		/// </summary>
		public void Insert(int index, ViewArray viewarray)
		{
			viewarrays.Insert(index, viewarray);
		}

		/// <summary>
		/// Removes the first ViewArray with the same reference.
		/// </summary>
		public void Remove(ViewArray viewarray)
		{
			// ArrayList.Remove matches with Equals. When ViewArray does not override Equals, that
			// means the same reference.
			viewarrays.Remove(viewarray);
		}

		/// <summary>
		/// Removes a ViewArray at it's given index on this store.
		/// </summary>
		public void RemoveAt(int index)
		{
			viewarrays.RemoveAt(index);
		}

		/// <summary>
		/// Removes a range of ViewArrays in this store inclusively at the given index until the count specified is reached.
		/// </summary>		
		public void RemoveRange(int index, int count)
		{
			viewarrays.RemoveRange(index, count);
		}

		/// <summary>
		/// Clears the whole view array in the current store.
		/// </summary>	
		public void Clear()
		{
			viewarrays.Clear();
		}

		/// <summary>
		/// Checks if a ViewArray with the same reference is contained in this store.
		/// </summary>
		public bool Contains(ViewArray viewarray)
		{
			return viewarrays.Contains(viewarray);
		}

		/// <summary>
		/// Returns the zero based index of a specified viewarray within the range of viewarrays in the current store
		/// beginning from an index up to a defined number of items.
		/// </summary>
		public int IndexOf(ViewArray viewarray, int startIndex, int count)
		{
			return viewarrays.IndexOf(viewarray, startIndex, count);
		}

		/// <summary>
		/// Returns the zero based index of a specified viewarray within the range of viewarrays in the current store
		/// beginning from an index up.
		/// </summary>
		public int IndexOf(ViewArray viewarray, int startIndex)
		{
			return viewarrays.IndexOf(viewarray, startIndex);
		}

		/// <summary>
		/// Returns the zero based index of a specified viewarray.
		/// </summary>
		public int IndexOf(ViewArray viewarray)
		{
			return viewarrays.IndexOf(viewarray);
		}

        /// <summary>
        /// Reverses the order of the view arrays in the array list in the specified range
        /// </summary>
        public void Reverse(int index, int count)
        {
            viewarrays.Reverse(index, count);
        }

        /// <summary>
        /// Reverses the order of the view arrays in the array list,
        /// starting at index 0, ending at Count - 1
        /// </summary>
        public void Reverse()
        {
            viewarrays.Reverse();
        }


		/// <summary>		
		/// Gets or sets the total number of view arrays this ReportViewArrayArray can contain.
		/// </summary>
		public int Capacity
		{
			get
			{
				return viewarrays.Capacity;
			}
			set
			{
				// Setting Capacity below Count throws ArgumentOutOfRangeException, as ArrayList
				// does.
				viewarrays.Capacity = value;
			}
		}

		/// <summary>		
		/// Gets the total number of ViewArrays this ReportViewArrayArray contains.
		/// </summary>
		public int Count
		{
			get
			{
				return viewarrays.Count;
            }
		}        

		/// <summary>
		/// Gets or sets the ViewArray with defined index within the range of ViewArrays contained in this ReportViewArrayArray.
		/// </summary>
		public ViewArray this[int index]
		{
			get
			{
				// An index outside 0 to Count-1 throws ArgumentOutOfRangeException.
				return (ViewArray)viewarrays[index];
			}
			set
			{
				if (null != value)
					viewarrays[index] = value;
				else
					throw (new BrireRenException("Attempt to store null into ReportViewArrayArray"));
			}
		}

        /// <summary>
        /// Copies a range of elements from an ArrayList to a compatible one-dimensional System.Array, 
        /// starting at the specified index of the target array.
        /// </summary>		
        public void CopyTo(int index, System.Array array, int arrayIndex, int count)
        {
            viewarrays.CopyTo(index, array, arrayIndex, count);
        }

        /// <summary>
        /// Copies the entire ReportViewArray to a compatible one-dimensional System.Array, 
        /// starting at the specified index of the target array.
        /// </summary>		
        public void CopyTo(System.Array array, int arrayIndex)
        {
            viewarrays.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Copies the entire ReportViewArray to a compatible one-dimensional System.Array, 
        /// starting at the beginning of the target array.
        /// </summary>		
        public void CopyTo(System.Array array)
        {
            viewarrays.CopyTo(array);
        }

        /// <summary>
        /// Gets a value indicating whether access to the ReportViewArray is synchronized (thread-safe).
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                // This reports the wrapped list, and a plain ArrayList gives false.
                return viewarrays.IsSynchronized;
            }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the ReportViewArray.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return viewarrays.SyncRoot;
            }
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the ReportViewArray.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Changing the store while this enumerator is in use makes the next MoveNext throw
            // InvalidOperationException.
            return viewarrays.GetEnumerator();
        }

		/// <summary>
		/// Public property representing the current selected view (if any) in the view array
		/// </summary>
		public int ActiveViewIndex
		{
			get
			{
				return activeViewIndex;
			}
			set
			{
				// The value is not checked against Count, so any int is accepted, including
				// negative ones.
				activeViewIndex = value;
			}
		}
    }
}
