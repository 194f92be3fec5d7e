/*
 * Holds grid columns keyed by data column name, plus a separate list that keeps their display
 * order. Lookups by name go through the dictionary and lookups by position go through the order
 * list. Both parts are written to XML and read back as a columns element followed by a columnOrder
 * element. FromXml fills the two parts independently, so the int indexer depends on the XML
 * listing the same names in both.
 */
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace Brareza.WebControls
{
	[System.Serializable]
	public class SimpleGridColumnCollection : IEnumerable<SimpleGridColumn>
	{
		/// <summary>
		/// Display order, by data column name. Each name here is looked up in _Columns by the int
		/// indexer, so a name missing from the dictionary makes that lookup throw.
		/// </summary>
		private List<string> _ColumnOrder = new List<string>();
		private Dictionary<string, SimpleGridColumn> _Columns = new Dictionary<string, SimpleGridColumn>();

		public SimpleGridColumn this[string columnName]
		{
			get
			{
				//Returns null if the column doesn't exist.
				if (_Columns.ContainsKey(columnName))
					return _Columns[columnName];
				
				return null;
			}
			// Replaces or adds an entry in the dictionary. A new name added here is also appended
			// to the order list, so the int indexer can reach it.
			set
			{
				if (!_Columns.ContainsKey(columnName))
					_ColumnOrder.Add(columnName);
				_Columns[columnName] = value;
			}
		}

		/// <summary>
		/// An out-of-range position returns null instead of throwing; for example, index 3 with
		/// three columns gives null.
		/// </summary>
		public SimpleGridColumn this[int index]
		{
			get
			{
				if (index >= 0 && index < _ColumnOrder.Count)
					return _Columns[_ColumnOrder[index]];

				return null;
			}
		}

		public int Count
		{
			get { return _Columns.Count; }
		}

		internal SimpleGridColumnCollection()
		{

		}

		/// <summary>
		/// Throws ArgumentException when the DataColumn is already present, unlike the string
		/// indexer, which replaces the existing entry.
		/// </summary>
		public void Add(SimpleGridColumn col)
		{
			_Columns.Add(col.DataColumn, col);
			_ColumnOrder.Add(col.DataColumn);
		}

		public bool ContainsKey(string dataColumn)
		{
			return _Columns.ContainsKey(dataColumn);
		}

		internal void ToXml(XmlWriter wr)
		{
			using (new SimpleGridElementWriter(wr, "columns"))
			{
				// Columns are written in dictionary enumeration order, while the display order
				// travels separately in the columnOrder element.
				foreach (SimpleGridColumn c in _Columns.Values)
					c.ToXml(wr);
			}

			using (new SimpleGridElementWriter(wr, "columnOrder"))
			{
				foreach (string colName in _ColumnOrder)
				{
					using (new SimpleGridElementWriter(wr, "column"))
						wr.WriteAttributeString("name", colName);
				}
			}
		}

		internal void FromXml(XmlReader r)
		{
			SimpleGridXmlTextReaderHelper.MoveToExpectedNode(r, "columns");

			if (!r.IsEmptyElement)
			{
				SimpleGridXmlNodeSetReader nsr = new SimpleGridXmlNodeSetReader(r);

				while (nsr.Next())
				{
					SimpleGridColumn col = new SimpleGridColumn();
					col.FromXml(r);
					_Columns.Add(col.DataColumn, col);
				}
			}
			
			SimpleGridXmlTextReaderHelper.MoveToExpectedNode(r, "columnOrder");
			
			if (!r.IsEmptyElement)
			{
				SimpleGridXmlNodeSetReader nsr = new SimpleGridXmlNodeSetReader(r);

				while (nsr.Next())
				{
					string columnName = r.GetAttribute("name");
					_ColumnOrder.Add(columnName);
				}
			}
		}

		#region IEnumerable<SimpleGridColumn> Members

		/// <summary>
		/// Enumeration follows the dictionary's values, not _ColumnOrder; use the int indexer to
		/// walk the columns in display order.
		/// </summary>
		public IEnumerator<SimpleGridColumn> GetEnumerator()
		{
			return _Columns.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _Columns.Values.GetEnumerator();
		}

		#endregion
	}
}
