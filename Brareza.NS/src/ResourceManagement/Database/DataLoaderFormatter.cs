using System;
using System.Globalization;
using System.Text;

namespace Brareza.NS.ResourceManagement.Database
{
	// Writes a column value as a T-SQL literal.
	public static class DataLoaderFormatter
	{
		public static string ToSql(Type type, object value)
		{
			if (value == null || value is DBNull)
				return "NULL";
			if (value is string)
				return "N'" + ((string)value).Replace("'", "''") + "'";
			if (value is Guid)
				return "'" + ((Guid)value).ToString("D") + "'";
			if (value is DateTime)
				return "'" + ((DateTime)value).ToString("yyyy-MM-ddTHH\\:mm\\:ss.fff", CultureInfo.InvariantCulture) + "'";
			if (value is bool)
				return (bool)value ? "1" : "0";
			var bytes = value as byte[];
			if (bytes != null)
			{
				var sb = new StringBuilder(2 + bytes.Length * 2).Append("0x");
				foreach (byte b in bytes)
					sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
				return sb.ToString();
			}
			if (value is IFormattable)
				return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			return "N'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
		}
	}
}
