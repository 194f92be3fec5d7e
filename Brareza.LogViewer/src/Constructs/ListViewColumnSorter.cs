using System;
using System.Collections;
using System.Windows.Forms;

namespace Brareza.LogViewer.Constructs
	{
	/// <summary>
	/// This class is an implementation of the 'IComparer' interface.
	/// </summary>
	public class ListViewColumnSorter : IComparer
		{
		/// <summary>
		/// Text of the sorted column is compared without regard to case.
		/// </summary>
		private readonly CaseInsensitiveComparer _objectCompare;

		/// <summary>
		/// Class constructor.  Initializes various elements
		/// </summary>
		public ListViewColumnSorter()
			{
			// Initialize the column to '0' (no columns)
			_columnToSort = 0;

			// Initialize the sort order to 'none'
			_orderOfSort = SortOrder.None;

			// Initialize the CaseInsensitiveComparer object
			_objectCompare = new CaseInsensitiveComparer();
			}

		private int _columnToSort;

		/// <summary>
		/// Gets or sets the number of the column to which to apply the sorting operation (Defaults to '0').
		/// </summary>
		public int SortColumn
			{
			get
				{
				return _columnToSort;
				}
			set
				{
				_columnToSort = value;
				}
			}

		public String SortColumnName { get; set; }

		private SortOrder _orderOfSort;

		/// <summary>
		/// Gets or sets the order of sorting to apply (for example, 'Ascending' or 'Descending').
		/// </summary>
		public SortOrder Order
			{
			get
				{
				return _orderOfSort;
				}
			set
				{
				_orderOfSort = value;
				}
			}

		/// <summary>
		/// Compares the text of the given column of two items using a case insensitive comparison.
		/// </summary>
		/// <param name="listviewX">Item to compare.</param>
		/// <param name="listviewY">Item to compare.</param>
		/// <param name="col">Column to compare.</param>
		/// <param name="order">Sort order to apply.</param>
		/// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'.</returns>
		public virtual int Compare(ListViewItem listviewX, ListViewItem listviewY, int col, SortOrder order)
			{
			int compareResult = _objectCompare.Compare(listviewX.SubItems[col].Text, listviewY.SubItems[col].Text);

			// Calculate correct return value based on object comparison
			if (order == SortOrder.Ascending)
				// Ascending sort is selected, return normal result of compare operation
				{
				return compareResult;
				}
			if (order == SortOrder.Descending)
				// Descending sort is selected, return negative result of compare operation
				{
				return (-compareResult);
				}
			// SortOrder.None treats every pair as equal.
			return 0;
			}

		public int Compare(object x, object y)
			{
			// A negative column or one beyond either item's subitems makes the pair compare equal
			// instead of throwing.
			if (_columnToSort < 0)
				{
				return 0;
				}

			// Cast the objects to be compared to ListViewItem objects
			var listviewX = (ListViewItem) x;

			if (_columnToSort >= listviewX.SubItems.Count)
				{
				return 0;
				}

			var listviewY = (ListViewItem) y;

			if (_columnToSort >= listviewY.SubItems.Count)
				{
				return 0;
				}

			return Compare(listviewX, listviewY, _columnToSort, _orderOfSort);
			}

		public void UpdateColumnIndicator(ListView view)
			{
			// Image index 0 marks ascending, 1 descending, -1 none.
			ListViewNativeMethods.SetColumnImage(view, SortColumn, Order,
			                                     Order == SortOrder.Ascending ? 0 : Order == SortOrder.Descending ? 1 : -1);
			}

		public void Click(ListView view, int colClick)
			{
			// Clicking the current column toggles direction; a None order becomes Ascending.
			if (colClick == SortColumn)
				{
				// Reverse the current sort direction for this column.
				if (Order == SortOrder.Ascending)
					{
					Order = SortOrder.Descending;
					}
				else
					{
					Order = SortOrder.Ascending;
					}
				}
			else
				{
				// Set the column number that is to be sorted; default to ascending.
				SortColumn = colClick;
				Order = SortOrder.Ascending;
				}

			// update column image
			UpdateColumnIndicator(view);

			// Perform the sort with these new sort options.
			if (!view.VirtualMode)
				{
				view.Sort();
				}
			}
		}
	}
