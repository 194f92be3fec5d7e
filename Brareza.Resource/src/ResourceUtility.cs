using System;
using System.Text.RegularExpressions;

using Brareza.Resource.DataAccessLayer;

namespace Brareza.Resource
{
	/// <summary>
	/// Helpers for resource data values: column lengths and generated numbers.
	/// </summary>
	public static class ResourceUtility
	{
		/// <summary>
		/// The length of a SQL type such as "nvarchar(50)", or -1 when it has none (e.g. "int",
		/// "nvarchar(max)").
		/// </summary>
		public static int getLengthFromSqlType(string sqlType)
		{
			Match match = Regex.Match(sqlType ?? string.Empty, @"\(\s*(\d+)\s*\)");
			return match.Success ? Int32.Parse(match.Groups[1].Value) : -1;
		}

		/// <summary>
		/// A new value for a mask: the mask's trailing zeros are replaced by the next counter
		/// value, padded to their width (e.g. "PC0000" with counter 17 gives "PC0017").
		/// </summary>
		public static string GetAutoGenerateValue(string mask)
		{
			string prefix = mask.TrimEnd('0');
			int width = mask.Length - prefix.Length;
			int counter;
			ResourceDataAccessLayer.Instance.spGetAssetTagCounter(out counter);
			return prefix + counter.ToString().PadLeft(width, '0');
		}
	}
}
