using System;
using System.Collections.Generic;
using System.Globalization;
using Brareza.Diagnostics.Utility;

namespace Brareza.TaskManagement
{
	/// <summary>
	/// String helpers for log text and attribute parsing.
	/// </summary>
	static class StringExtensions
	{
		public static string InvariantFormat(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>Null or text that is no whole number gives def.</summary>
		public static long Str2Long(this string s, long def)
		{
			long value;
			return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
		}

		public static int SafeLength(this string s)
		{
			return s == null ? 0 : s.Length;
		}

		/// <summary>The ids or texts joined by the delimiter, e.g. "a,b,c".</summary>
		public static string Glue(this IEnumerable<Guid> guids, char delimiter)
		{
			return GuidOps.Glue(guids, delimiter);
		}

		public static string Glue(this IEnumerable<string> values, char delimiter)
		{
			return StringOps.Glue(values, delimiter);
		}
	}
}
