using System;
using System.Collections;


namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This class is a modified version of the standard .NET ListBox Control.
	/// Specifically it gives us a sort utility to sort the ListBox.
	/// </summary>
	[Obsolete("This class will be removed or made internal to the platform.", false)]
	public class SortableListBoxControl : System.Web.UI.WebControls.ListBox, IComparer
	{

		/// <summary>
		/// Items are copied out, cleared and re-added in order of their Text. Selected state
		/// travels with each ListItem object. ArrayList.Sort is not stable, so items with equal
		/// text may swap places.
		/// </summary>
		public void Sort()
		{
			ArrayList sortedItems = new ArrayList();
			// Add the current ListBox items to an ArrayList, so that they can then be sorted
			foreach (System.Web.UI.WebControls.ListItem i in base.Items)
				sortedItems.Add(i);

			// Clear the listbox items of their unsorted form.
			base.Items.Clear();
				 
			// The ArrayList sort implementation allows for an external sort function to be used - we pass in ourself (the listbox)
			sortedItems.Sort(this);		

			// Add the now sorted items to the listbox
			foreach(System.Web.UI.WebControls.ListItem i in sortedItems)
				base.Items.Add(i);
		}

		// Sorts the ListboxItems based upon the .text property 
		// Used by the ArrayList classes internal sorting mechanisim - part of the implementation of IComparer
		public int Compare(object x, object y)
		{
			string XValue = "";
			string YValue = "";

			// The ArrayList is being used to sort .NET ListItem Items.
			if ( (x is System.Web.UI.WebControls.ListItem) && (y is System.Web.UI.WebControls.ListItem) )
			{
				// Sorts by Text only, ignoring Value. CompareTo uses the current culture's
				// comparison.
				XValue = ((System.Web.UI.WebControls.ListItem)x).Text;
				YValue = ((System.Web.UI.WebControls.ListItem)y).Text;

				return (XValue.CompareTo(YValue)); 
			}
			else // The ArrayList is sorting something that we havent implemented.
				throw new Brareza.NS.Exceptions.BrireRenException("Attempting to compare invalid objects");
		}

	}



}
