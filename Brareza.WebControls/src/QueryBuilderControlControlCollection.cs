using System;
using System.Web.UI;
using System.ComponentModel;
using System.Collections;

namespace Brareza.WebControls
{
	/// <summary>
	/// A strong collection which holds <see cref="System.Web.UI.Control" /> objects.
	/// </summary>
	[ToolboxItem(false)]
	public class QueryBuilderControlControlCollection : CollectionBase
	{
		/// <summary>
		/// The item in the collection at a specified index.
		/// </summary>
		public Control this[int index]
		{
			// The cast throws if a non-Control object was stored through the untyped List.
			get { return (Control) (List[index]); }
			set { List[index] = value; }
		}
		
		/// <summary>
		/// Adds a new control to the collection.
		/// </summary>
		public int Add(Control c)
		{
			// Returns the new item's index; duplicates and nulls are not rejected here.
			return List.Add(c);
		}
		
		/// <summary>
		/// Determines if the the collection contains an intem.
		/// </summary>
		public bool Contains(Control c)
		{
			return List.Contains(c);
		}
		
		/// <summary>
		/// The index in the list box containing the specific item.
		/// </summary>
		public int IndexOf(Control c)
		{
			return List.IndexOf(c);
		}
		
		/// <summary>
		/// Inserts an item at a specific index.
		/// </summary>
		public void Insert(int index, Control c)
		{
			List.Insert(index, c);
		}
		
		/// <summary>
		/// Removes an item from the collection.
		/// </summary>
		public void Remove(Control c)
		{
			// Removes only the first matching entry and does nothing if the control is absent.
			List.Remove(c);
		}
	}
}
