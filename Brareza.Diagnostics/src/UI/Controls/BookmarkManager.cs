using System.Collections.Generic;

namespace Brareza.Diagnostics.UI.Controls
{
	/// <summary>
	/// Default bookmark store of WindowGrid: a list kept in row order.
	/// </summary>
	public class BookmarkManager : IBookmarkManager
	{
		private readonly List<WindowGridBookmark> bookmarks = new List<WindowGridBookmark>();

		public virtual void RegisterBookmark(WindowGridBookmark bookmark)
		{
			lock (bookmarks)
			{
				int index = 0;
				while (index < bookmarks.Count && bookmarks[index].Row <= bookmark.Row)
					index++;
				bookmarks.Insert(index, bookmark);
			}
		}

		public virtual void DeregisterBookmark(WindowGridBookmark bookmark)
		{
			lock (bookmarks)
			{
				bookmarks.Remove(bookmark);
			}
		}

		public virtual WindowGridBookmark[] GetByRange(int fromRow, int toRow)
		{
			lock (bookmarks)
			{
				List<WindowGridBookmark> found = bookmarks.FindAll(b => b.Row >= fromRow && b.Row <= toRow);
				return found.Count > 0 ? found.ToArray() : null;
			}
		}

		public virtual WindowGridBookmark Next(int row)
		{
			lock (bookmarks)
			{
				return bookmarks.Find(b => b.Row > row);
			}
		}

		public virtual WindowGridBookmark Previous(int row)
		{
			lock (bookmarks)
			{
				return bookmarks.FindLast(b => b.Row < row);
			}
		}
	}
}
