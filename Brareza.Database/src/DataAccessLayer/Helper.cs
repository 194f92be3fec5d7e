using System;
using System.Diagnostics.CodeAnalysis;

namespace Brareza.Database.DataAccessLayer
{
	/// <summary>
	/// Summary description for Helper.
	/// </summary>
	public static class Helper
	{
		/// <summary>
		/// This allows strings from DB to be returned as null
		/// </summary>
		public static T GetNullableDBField<T>(T o)
		{
			// Only a boxed DBNull matches; any other value, including null, is returned unchanged.
			if ((object)o == DBNull.Value)
			{
				return default(T);
			}
			return o;
		}

		/// <summary>
		/// Replaces the specified delimiter with an empty value
		/// </summary>
		/// <param name="input">The string to check</param>
		/// <param name="delimiter">The delimiter to check for</param>
		/// <param name="emptyDelimiter">The delimiter to be used in place of an empty string</param>
		/// <param name="nullDelimiter">The delimiter to be used in place of a null</param>
		/// <returns>The new string</returns>
		public static string ReplaceDelimiters(object input, string delimiter, string emptyDelimiter, string nullDelimiter)
		{
			// Null and empty input get separate markers so the two stay distinguishable after the
			// delimiter is stripped.
			if (input == null)
			{
				return nullDelimiter;
			}
			// Convert.ToString uses the current culture for numbers and dates.
			string inputString = Convert.ToString(input);
			if (inputString.Length == 0)
			{
				return emptyDelimiter;
			}
			// Every occurrence is removed, so "a|b" with delimiter "|" becomes "ab".
			return inputString.Replace(delimiter, "");
		}

		/// <summary>
		/// Creates a table variable
		/// </summary>
		/// <param name="procName">The name of the procedure</param>
		[Obsolete("This method was never implemented.")]
		[SuppressMessage("Microsoft.Usage", "CA1801", Justification = "Obsolete. Never implemented.")]
		public static void CreateTempTable(string procName)
		{
			throw new NotImplementedException();
		}
	}
}
