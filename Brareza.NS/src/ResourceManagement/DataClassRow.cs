using System;
using System.Collections;
using System.Globalization;

namespace Brareza.NS.ResourceManagement
{
	// One row of a data class for a resource: column values by name (case-insensitive) and what
	// the loader does with the row.
	[Serializable]
	public class DataClassRow : IReadOnlyDataClassRow
	{
		public enum Action
		{
			Insert = 0,
			Update = 1,
			Merge = 2,
			Delete = 3
		}

		private readonly Hashtable m_columns = new Hashtable(StringComparer.OrdinalIgnoreCase);

		public DataClassRow()
		{
			RowAction = Action.Insert;
		}

		public Guid ResourceGuid { get; set; }

		public Action RowAction { get; set; }

		// Set for rows the loader must skip.
		public bool IgnoreRow { get; set; }

		public int Count
		{
			get { return m_columns.Count; }
		}

		// The value of a column, or null when the row has no such column.
		public string this[string columnName]
		{
			get
			{
				var column = (DataClassColumn)m_columns[columnName];
				return column == null ? null : column.Value;
			}
		}

		// Adds the column, replacing one of the same name.
		public void AddColumn(DataClassColumn column)
		{
			m_columns[column.Name] = column;
		}

		public void SetColumn(string columnName, string value)
		{
			AddColumn(new DataClassColumn(columnName, value));
		}

		public void SetColumn(string columnName, int value)
		{
			SetColumn(columnName, value.ToString(CultureInfo.InvariantCulture));
		}

		// Dates are written as "yyyy-MM-dd HH:mm:ss.fff", the form the data loader parses.
		public void SetColumn(string columnName, DateTime value)
		{
			SetColumn(columnName, value.ToString("yyyy-MM-dd HH\\:mm\\:ss.fff", CultureInfo.InvariantCulture));
		}

		public bool TryGetColumn(string columnName, out DataClassColumn column)
		{
			column = (DataClassColumn)m_columns[columnName];
			return column != null;
		}

		public string GetValue(string columnName)
		{
			return this[columnName];
		}

		public DataClassColumnEnumerator GetEnumerator()
		{
			return new DataClassColumnEnumerator(m_columns);
		}
	}
}
