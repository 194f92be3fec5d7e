using System;
using System.Collections.Generic;
using System.Globalization;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Utilities.DataAccessLayer;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Localised item strings kept in the database, looked up by item guid and string reference.
	/// </summary>
	public static class StringManager
	{
		/// <summary>
		/// The string in the current UI culture (the database falls back along the culture chain); null when there is none.
		/// </summary>
		public static string GetString(Guid baseGuid, string stringRef)
		{
			string value;
			DataAccessLayer<StringManagerDAL>.Instance.spGetLocalisedString(CultureInfo.CurrentUICulture.Name, stringRef, baseGuid, out value);
			return value;
		}

		/// <summary>
		/// The string prefix + stringRef of the first base guid, in order, that has one; null when none has.
		/// </summary>
		public static string GetString(IEnumerable<Guid> baseGuids, string prefix, string stringRef)
		{
			foreach (Guid baseGuid in baseGuids)
			{
				string value = GetString(baseGuid, prefix + stringRef);
				if (value != null)
					return value;
			}
			return null;
		}

		/// <summary>
		/// The item's strings in the current UI culture, by reference.
		/// </summary>
		public static StringSet GetStringSet(Guid baseGuid)
		{
			var set = new StringSet(baseGuid);
			foreach (BrarezaString s in GetStrings(baseGuid, true))
				if (s.StringRef != null && !set.Contains(s.StringRef))
					set.Add(s.StringRef, s.String);
			return set;
		}

		/// <summary>
		/// The item's strings: in the current UI culture only, or in every culture stored.
		/// </summary>
		public static List<BrarezaString> GetStrings(Guid baseGuid, bool currentCultureOnly)
		{
			List<BrarezaString> strings = currentCultureOnly
				? DataAccessLayer<StringManagerDAL>.Instance.spGetLocalisedStringsByGuid(baseGuid, CultureInfo.CurrentUICulture.Name)
				: DataAccessLayer<StringManagerDAL>.Instance.spGetLocalisedStringsByGuid(baseGuid);
			return strings ?? new List<BrarezaString>();
		}

		public static void SetString(Guid baseGuid, string stringRef, CultureInfo culture, string value)
		{
			DataAccessLayer<StringManagerDAL>.Instance.spSetString(baseGuid, stringRef, culture.Name, value);
		}

		public static void DeleteString(Guid baseGuid, string stringRef)
		{
			DataAccessLayer<StringManagerDAL>.Instance.spStringDelete(baseGuid, stringRef);
		}
	}
}
