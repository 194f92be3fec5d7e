using System;
using System.ComponentModel;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Brareza.Common;
using ComponentArt.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// A type safe collection of SearchSelectControl items.
	/// </summary>
	[ToolboxItem(false)]
	public class QueryBuilderControlSearchSelectControlCollection : CollectionBase
	{
		/// <summary>
		/// Gets or sets the item at a specific index.
		/// </summary>
		/// <value>A SearchSelectControl.</value>
		public SearchSelectControl this[int index]
		{
			get
			{
				// The cast throws InvalidCastException if something other than a
				// SearchSelectControl was put in through the untyped IList.
				return (SearchSelectControl)this.List[index];
			}
			set
			{
				List[index] = value;
			}
		}

		/// <summary>
		/// Adds an item to the collection.
		/// </summary>
		/// <param name="ssc">A SearchSelectControl.</param>
		/// <returns>The numeric index of the new item.</returns>
		public int Add(SearchSelectControl ssc)
		{
			// CollectionBase allows null and duplicates; Contains, IndexOf and Remove act on the
			// first match.
			return List.Add(ssc);
		}

		/// <summary>
		/// Tells you whether a SearchSelectControl belongs in this collection.
		/// </summary>
		/// <param name="ssc">A SearchSelectControl.</param>
		/// <returns>True if the item belongs to this collection, otherwise, false.</returns>
		public bool Contains(SearchSelectControl ssc)
		{
			return List.Contains(ssc);
		}

		/// <summary>
		/// The index of a SearchSelectControl in this collection.
		/// </summary>
		/// <param name="ssc">A SearchSelectControl in this collection.</param>
		/// <returns>The numeric index of the searchSelectControl in this collection.</returns>
		public int IndexOf(SearchSelectControl ssc)
		{
			return List.IndexOf(ssc);
		}

		/// <summary>
		/// Inserts an item at a specified index within this collection.
		/// </summary>
		/// <param name="index">The index for insertion.</param>
		/// <param name="ssc">A SearchSelectControl.</param>
		public void Insert(int index, SearchSelectControl ssc)
		{
			List.Insert(index, ssc);
		}

		/// <summary>
		/// Removes a specified SearchSelectControl from this collection.
		/// </summary>
		/// <param name="ssc">A SearchSelectControl.</param>
		public void Remove(SearchSelectControl ssc)
		{
			// Removing an item that is not present throws ArgumentException from CollectionBase.
			List.Remove(ssc);
		}
	}
}
