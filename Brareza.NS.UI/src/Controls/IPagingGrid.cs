using System;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Interface used by PageManager  and NumericPager classes
	/// </summary>
	public interface IPagingGrid
	{
		/// <summary>
		/// Used by PageManager and NumericPager to identify the grid they drive.
		/// </summary>
		string UniqueID { get; }								// get the UniqueID of the consumer
		/// <summary>
		/// Exposed so pagers can react when the grid is data bound.
		/// </summary>
		event EventHandler DataBinding;							// can this object be databound
		int PageSize { get; set; }

		int SelectedIndex { get; set; }							// item selected in Grid
		bool HidePager { get; set; }							// whether we are hide the pager control

		void ChangePage( int pageNumber );				// change the current selected Page

		int CurrentPageIndex { get; set; }				// Index of the current selected page

		int PageCount { get; }							// count of pages that are in the view + current - 1

		int RowCount { get; }							// count of rows that are in the view
	}
}
