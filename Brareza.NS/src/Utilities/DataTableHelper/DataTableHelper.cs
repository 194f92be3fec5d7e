using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Brareza.NS.Utilities.DataTableHelper
{
	/// <summary>
	/// Operations over the rows of a data table.
	/// </summary>
	public static class DataTableHelper
	{
		/// <summary>
		/// Keeps one row for each distinct combination of the given columns.
		/// </summary>
		public class DataTableDistinctSelector
		{
			/// <summary>
			/// Removes every row whose values in the key columns repeat an earlier row's; the first
			/// row of each combination stays.
			/// </summary>
			public void RemoveDuplicateRows(ref DataTable table, string[] keyColumns)
			{
				HashSet<string> seen = new HashSet<string>();
				List<DataRow> duplicates = new List<DataRow>();
				foreach (DataRow row in table.Rows)
				{
					StringBuilder key = new StringBuilder();
					foreach (string column in keyColumns)
						key.Append(Convert.ToString(row[column])).Append('\u0001');
					if (!seen.Add(key.ToString()))
						duplicates.Add(row);
				}
				foreach (DataRow row in duplicates)
					table.Rows.Remove(row);
			}
		}
	}
}
