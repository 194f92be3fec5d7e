using System;
using System.Globalization;

namespace Brareza.Diagnostics.Utility
{
	public static class StringOps
	{
		/// <summary>Null and DBNull give an empty string; other values their invariant text.</summary>
		public static string ToString(object o)
		{
			if (o == null || o is DBNull)
				return string.Empty;
			return Convert.ToString(o, CultureInfo.InvariantCulture);
		}

		public static bool IsNotEmpty(string s)
		{
			return !string.IsNullOrEmpty(s);
		}

		/// <summary>The first value unless it is empty, then the second.</summary>
		public static string Choose(string first, string second)
		{
			return string.IsNullOrEmpty(first) ? second : first;
		}

		/// <summary>The first value that is not empty, else the last one (null when there is none).</summary>
		public static string Choose(params string[] values)
		{
			if (values == null || values.Length == 0)
				return null;
			foreach (string value in values)
				if (!string.IsNullOrEmpty(value))
					return value;
			return values[values.Length - 1];
		}

		/// <summary>Same as Choose: the first string unless it is empty.</summary>
		public static string ChooseString(string first, string second)
		{
			return Choose(first, second);
		}

		/// <summary>The values' texts joined by the delimiter; null gives an empty string.</summary>
		public static string Glue(System.Collections.IEnumerable values, char delimiter)
		{
			if (values == null)
				return string.Empty;
			var sb = new System.Text.StringBuilder();
			foreach (object value in values)
			{
				if (sb.Length > 0)
					sb.Append(delimiter);
				sb.Append(ToString(value));
			}
			return sb.ToString();
		}

		public static string Format(string format, params object[] args)
		{
			return string.Format(CultureInfo.CurrentCulture, format, args);
		}
	}
}
