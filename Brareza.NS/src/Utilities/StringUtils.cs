using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Brareza.NS.Utilities
{
	public static class StringUtils
	{
		/// <summary>
		/// "true", "yes", "on" or a non-zero number (case-insensitive, trimmed) are true.
		/// </summary>
		public static bool IsTrueText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;
			text = text.Trim();
			long number;
			if (long.TryParse(text, out number))
				return number != 0;
			return string.Equals(text, "true", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(text, "yes", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(text, "on", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// True when the text is a whole number (optional sign, digits only).
		/// </summary>
		public static bool IsNumeric(string text)
		{
			long number;
			return !string.IsNullOrEmpty(text) && long.TryParse(text.Trim(), out number);
		}

		/// <summary>
		/// Upper-case hex of the bytes, two digits a byte.
		/// </summary>
		public static string ByteArrayToString(byte[] bytes)
		{
			if (bytes == null)
				return string.Empty;
			var sb = new StringBuilder(bytes.Length * 2);
			foreach (byte b in bytes)
				sb.Append(b.ToString("X2"));
			return sb.ToString();
		}

		private static readonly Regex SqlComments = new Regex(@"'(?:[^']|'')*'|--[^\r\n]*|/\*.*?\*/", RegexOptions.Singleline | RegexOptions.Compiled);

		/// <summary>
		/// Removes -- and /* */ comments from SQL text, leaving string literals as they are.
		/// </summary>
		public static string StripSqlComments(string sql)
		{
			if (string.IsNullOrEmpty(sql))
				return sql;
			return SqlComments.Replace(sql, m => m.Value[0] == '\'' ? m.Value : (m.Value.StartsWith("/*") ? " " : string.Empty));
		}
	}
}
