using System;
using System.Data;

namespace Brareza.NS.Utilities.DataTableHelper
{
	/// <summary>
	/// Reads data table fields that may hold NULL.
	/// </summary>
	public static class DataTableFieldHelper
	{
		/// <summary>
		/// The field's value, or defaultValue when it is NULL.
		/// </summary>
		public static object SafeReadDbField(DataRow row, int column, object defaultValue)
		{
			object value = row[column];
			return value == null || value == DBNull.Value ? defaultValue : value;
		}
	}
}
