/*
 * A drop-down list that reorders its own items by their display text, acting as its own comparer
 * for the sort.
 */
using System;
using System.Web;
using System.Collections;
using System.Web.UI.WebControls;
using Brareza.NS.Exceptions;
using Brareza.NS;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// DropDownControl which implements IComparer
	/// </summary>
	[Obsolete("This class will be removed or made internal to the platform.")]
	public class SortableDropDownControl
		: DropDownList, IComparer
	{
		public void Sort()
		{
			ArrayList ar = new ArrayList();
			foreach ( ListItem item in this.Items )
			{
				ar.Add ( item );
			}

			// Items are copied out and the list is cleared so they can be added back in sorted
			// order.
			this.Items.Clear();

			ar.Sort ( this );

			foreach ( ListItem item in ar )
			{
				this.Items.Add ( item );
			}
		}

		#region IComparer Members
		public int Compare(object x, object y)
		{
			string x1 = "";
			string y1 = "";
			if ( x is ListItem && y is ListItem )
			{
				x1 = ((ListItem)x).Text;
				y1 = ((ListItem)y).Text;

				// string.CompareTo compares using the current culture, so the resulting order can
				// differ between cultures. Non-ListItem arguments throw below.
				return x1.CompareTo(y1);
			}
			else
			{
				throw new BrireRenException ( "Attempting to compare invalid objects" );
			}
		}
		#endregion
	}
}
