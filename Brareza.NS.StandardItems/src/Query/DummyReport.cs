/*
 * Wraps in-memory data as a report, so report code can show it without a stored query. Each
 * constructor turns its input into a DataTable: one given directly, one built from a
 * NameValueCollection as a single row with a column per key, or one built from any collection as a
 * single column of strings. It then adds that table to Queries as a DummyQuery. Only the DataTable
 * constructor and SetDummyReportData also set m_lastSet and m_dataTableIndex.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Runtime.InteropServices;

using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems.Query
{
	[Obsolete("6.0 reporting will be removed at some future date.")]
	[Serializable]
	[Guid("4BEEF3C1-8B96-466f-AAD3-12FACF60276B")]
	public class DummyReport : Brareza.NS.StandardItems.Query.Report
	{
		public DummyReport() 
		{
		}

		public DummyReport(DataTable dt) : this()
		{
			Queries.Add(new DummyQuery(dt));

			// A table can belong to only one DataSet, so a new set is made only for a table that
			// has none; otherwise its existing set and position are reused.
			if(dt.DataSet == null)
			{
				m_lastSet = new DataSet();
				m_lastSet.Tables.Add(dt);
				m_dataTableIndex = 0;
			}
			else
			{
				m_lastSet = dt.DataSet; m_dataTableIndex = dt.DataSet.Tables.IndexOf(dt);
			}
		}

		public DummyReport(NameValueCollection nameValues) : this()
		{
			DataTable dt = new DataTable();
			string name;
			foreach(string key in nameValues.Keys)
			{
				name = key;
				dt.Columns.Add(name);
			}
			// The one row has to exist before the loop below fills its cells by column name.
			dt.Rows.Add(dt.NewRow());
			foreach(string key in nameValues.Keys)
			{
				name = key;
				string val = nameValues[name];
				dt.Rows[0][name] = val;
			}
			Queries.Add(new DummyQuery(dt));
		}

		public DummyReport(System.Collections.ICollection collection) : this()
		{
			DataTable dt = new DataTable();
			
			dt.Columns.Add("Collection");
			foreach(object o in collection)
				dt.Rows.Add(new object[] {o.ToString()});
	
			Queries.Add(new DummyQuery(dt));
		}

		public void SetDummyReportData(DataTable dt)
		{
			Queries.Add(new DummyQuery(dt));

			if(dt.DataSet == null)
			{
				m_lastSet = new DataSet();
				m_lastSet.Tables.Add(dt);
				m_dataTableIndex = 0;
			}
			else
			{
				m_lastSet = dt.DataSet; m_dataTableIndex = dt.DataSet.Tables.IndexOf(dt);
			}
		}

		public StringCollection HiddenColumns
		{
			get 
			{ 
				// The cast throws InvalidCastException if the active query's default view is not a
				// GridView.
				GridView gridView = (GridView)Queries.ActiveQuery.Views.DefaultView;
				return gridView.HiddenColumns; 
			}
		}
	}
}
