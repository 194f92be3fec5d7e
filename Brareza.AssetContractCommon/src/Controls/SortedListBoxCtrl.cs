using System;
using System.Collections;
using System.Web.UI.WebControls;
using System.Web.UI;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// A list box that keeps its items sorted alphabetically.
	/// </summary>
	[ToolboxData("<{0}:SortedListBoxCtrl runat=server></{0}:SortedListBoxCtrl>")]
	public class SortedListBoxCtrl : System.Web.UI.WebControls.ListBox
	{
		/// <summary>
		/// Sorting here catches items added or removed anywhere earlier in the request, including
		/// postback event handlers.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			//sort every time someone updates us during postback
			Sort();

			base.OnPreRender (e);
		}

		/// <summary>
		/// Sorts the items of this list box.
		/// </summary>
		public void Sort()
		{
			SortCollection(this.Items);
		}


		/// <summary>
		/// Sorts the given collection from A-Z alphabetically.
		/// </summary>
		/// <param name="collection">The items to sort.</param>
		public static void SortCollection(ListItemCollection collection)
		{
			// extract existing items
			ListItem[] existingItems = new ListItem[collection.Count];
			// Items are copied out first because the collection is cleared below, and the sorted
			// array is then written back.
			collection.CopyTo(existingItems, 0);

			// sort existing items
			Array.Sort(existingItems, new ListItemComparer());

			// replace existing items with sorted items
			collection.Clear();
			collection.AddRange(existingItems);
		}

		/// <summary>
		/// Compares two ListItems without regard to case
		/// </summary>
		protected class ListItemComparer : IComparer
		{
			public ListItemComparer()
			{
			}
			/// <summary>
			/// Compares by display text only, ignoring case; values play no part. Both arguments
			/// must be ListItem objects, or the Text access fails.
			/// </summary>
			public int Compare(object x, object y)
			{
				ListItem listItem1 = x as ListItem;
				ListItem listItem2 = y as ListItem;
				var comparer = new CaseInsensitiveComparer();
				return comparer.Compare(listItem1.Text, listItem2.Text);
			}
		}
	}
}
