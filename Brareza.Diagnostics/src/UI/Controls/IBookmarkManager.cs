namespace Brareza.Diagnostics.UI.Controls
{
	/// <summary>
	/// Keeps the bookmarks of a WindowGrid by row.
	/// </summary>
	public interface IBookmarkManager
	{
		void RegisterBookmark(WindowGridBookmark bookmark);

		void DeregisterBookmark(WindowGridBookmark bookmark);

		/// <summary>Bookmarks on rows from fromRow to toRow inclusive, or null when there are none.</summary>
		WindowGridBookmark[] GetByRange(int fromRow, int toRow);

		/// <summary>The first bookmark on a row after the given row, or null.</summary>
		WindowGridBookmark Next(int row);

		/// <summary>The last bookmark on a row before the given row, or null.</summary>
		WindowGridBookmark Previous(int row);
	}
}
