/*
 * Carries grid view options and serialises them as one options element: sort column and direction,
 * filter, rows per group, grouping column index, a session id and the column set. ToXml writes the
 * scalar values as attributes and then the columns. FromXml reads them back in the same order and
 * replaces the column collection.
 */
using System.Xml;

using System.Web.UI.WebControls;

namespace Brareza.WebControls
{
	[System.Serializable]
	public class SimpleGridControlOptions
	{
		private SimpleGridColumnCollection _Columns = new SimpleGridColumnCollection();

		private string _SortBy = string.Empty;
		private SortDirection _SortOrder;
		private string _Filter = string.Empty;
		private int _RowsPerGroup = 100;
		private int _GroupByColumnIndex = -1;
		/// <summary>
		/// A new GUID string for each instance, unless the setter or FromXml replaces it.
		/// </summary>
		private string _SessionID = System.Guid.NewGuid().ToString();

		internal SimpleGridColumnCollection Columns
		{
			get { return _Columns; }
		}

		public string SortBy
		{
			get { return _SortBy; }
			set { _SortBy = value; }
		}

		public SortDirection SortOrder
		{
			get { return _SortOrder; }
			set { _SortOrder = value; }
		}

		public string Filter
		{
			get { return _Filter; }
			set { _Filter = value; }
		}

		public int RowsPerGroup
		{
			get { return _RowsPerGroup; }
			set { _RowsPerGroup = value; }
		}

		public int GroupByColumnIndex
		{
			get { return _GroupByColumnIndex; }
			set { _GroupByColumnIndex = value; }
		}

		public string SessionID
		{
			get { return _SessionID; }
			set { _SessionID = value; }
		}

		internal SimpleGridControlOptions()
		{
		}

		internal void ToXml(XmlWriter wr)
		{
			using (new SimpleGridElementWriter(wr, "options"))
			{
				wr.WriteAttributeString("maxRows", _RowsPerGroup.ToString());
				wr.WriteAttributeString("sortColumn", _SortBy);
				// The "g" format writes the enum name, Ascending or Descending, which FromXml
				// compares against. Any other value read back becomes Descending.
				wr.WriteAttributeString("sortAscending", _SortOrder.ToString("g"));
				wr.WriteAttributeString("filter", _Filter);
				wr.WriteAttributeString("groupBy", _GroupByColumnIndex.ToString());
				wr.WriteAttributeString("sessionId", _SessionID);
				_Columns.ToXml(wr);
			}
		}

		internal void FromXml(XmlReader r)
		{
			SimpleGridXmlTextReaderHelper.MoveToExpectedNode(r, "options");

			// maxRows and groupBy must be present and numeric, or int.Parse throws. The other
			// attributes come back null when absent.
			_RowsPerGroup = int.Parse(r.GetAttribute("maxRows"));
			_SortBy = r.GetAttribute("sortColumn");
			_SortOrder = (r.GetAttribute("sortAscending") == "Ascending" ? SortDirection.Ascending : SortDirection.Descending);
			_Filter = r.GetAttribute("filter");
			_GroupByColumnIndex = int.Parse(r.GetAttribute("groupBy"));
			_SessionID = r.GetAttribute("sessionId");
			
			// A fresh collection is created, so columns held before this call are dropped rather
			// than merged.
			_Columns = new SimpleGridColumnCollection();
			
			_Columns.FromXml(r);
		}
	}
}
