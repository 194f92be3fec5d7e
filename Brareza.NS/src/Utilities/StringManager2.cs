using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Utilities.DataAccessLayer;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Localized item strings by item guid and reference, in a given culture or the current UI culture, one or many at a time.
	/// </summary>
	public static class StringManager2
	{
		/// <summary>Strings read ahead by CacheStrings on this thread, by base guid, reference and culture.</summary>
		[ThreadStatic]
		private static Dictionary<string, string> s_cachedStrings;

		public static string GetString(Guid baseGuid, string stringRef)
		{
			return GetString(baseGuid, stringRef, CultureInfo.CurrentUICulture);
		}

		/// <summary>
		/// The string in the culture (the database falls back along the culture chain); null when there is none.
		/// </summary>
		public static string GetString(Guid baseGuid, string stringRef, CultureInfo culture)
		{
			string value;
			string key = CacheKey(baseGuid, stringRef, culture);
			if (s_cachedStrings != null && s_cachedStrings.TryGetValue(key, out value))
			{
				s_cachedStrings.Remove(key);
				return value;
			}
			DataAccessLayer<StringManagerDAL>.Instance.spGetLocalisedString((culture ?? CultureInfo.CurrentUICulture).Name, stringRef, baseGuid, out value);
			return value;
		}

		/// <summary>
		/// Reads the strings of the lookups in one call; the GetString calls on this thread that follow take each of them once.
		/// </summary>
		public static void CacheStrings(List<BrarezaString> lookups)
		{
			List<BrarezaString> found = GetStrings(lookups);
			var cached = new Dictionary<string, string>();
			foreach (BrarezaString lookup in lookups)
			{
				BrarezaString str = found.FirstOrDefault(f => f.BaseGuid == lookup.BaseGuid && f.StringRef == lookup.StringRef);
				if (str != null)
					cached[CacheKey(lookup.BaseGuid, lookup.StringRef, lookup.CultureInfo)] = str.String;
			}
			s_cachedStrings = cached;
		}

		private static string CacheKey(Guid baseGuid, string stringRef, CultureInfo culture)
		{
			return baseGuid.ToString() + "|" + stringRef + "|" + (culture ?? CultureInfo.CurrentUICulture).Name;
		}

		public static void SetString(Guid baseGuid, string stringRef, string value)
		{
			StringManager.SetString(baseGuid, stringRef, CultureInfo.CurrentUICulture, value);
		}

		public static void DeleteStrings(Guid baseGuid, string stringRef)
		{
			StringManager.DeleteString(baseGuid, stringRef);
		}

		/// <summary>
		/// The strings of the lookups (base guid, reference, culture) in one call; lookups without a string are left out.
		/// </summary>
		public static List<BrarezaString> GetStrings(IEnumerable<BrarezaString> lookups)
		{
			List<DalStringLookup> dal = lookups.Select(l => new DalStringLookup(l)).ToList();
			if (dal.Count == 0)
				return new List<BrarezaString>();
			return DataAccessLayer<StringManagerDAL>.Instance.spGetLocalisedStrings(dal) ?? new List<BrarezaString>();
		}

		/// <summary>
		/// Stores the strings in one call; for a repeated key the last string wins.
		/// </summary>
		public static void SetStrings(IEnumerable<BrarezaString> strings)
		{
			DataAccessLayer<StringManagerDAL>.Instance.spSetStringsUnique(strings.Cast<IBrarezaStringContent>().ToList());
		}

		/// <summary>
		/// The string of the reference for each item, by item guid; with useItemNames, items without the string get their stored name.
		/// </summary>
		public static LocalizedItemStringMap<SimpleBrarezaString> GetItemStringsAsSimpleMap(ICollection<Guid> baseGuids, string stringRef, CultureInfo culture, bool useItemNames)
		{
			LocalizedItemStringMap<SimpleBrarezaString> map = DataAccessLayer<StringManagerDAL>.Instance.spGetLocalisedItemStrings2AsSimpleMap(baseGuids, stringRef, (culture ?? CultureInfo.CurrentUICulture).Name);
			if (useItemNames && map != null)
				foreach (Guid guid in baseGuids)
					if (map[guid] == null)
						map[guid] = Brareza.NS.ItemManagement.Item.GetName(guid);
			return map;
		}

		/// <summary>
		/// The stored names of the items by guid, read in one query; a guid with no item or no name maps to null,
		/// which is logged when missingOrUnnamedEventName is set.
		/// </summary>
		public static Dictionary<Guid, string> GetNamesMap(ICollection<Guid> itemGuids, bool missingOrUnnamedEventName = true)
		{
			var names = new Dictionary<Guid, string>(itemGuids.Count);
			foreach (Guid guid in itemGuids)
				names[guid] = null;
			DatabaseAbilities.ExecuteContainer("select i.[Guid], i.[Name] from dbo.fnListToGuidTableDal2(@guids) t join [Item] i on i.[Guid] = t.ui", names,
				(reader, map) => map[reader.GetGuid(0)] = reader.IsDBNull(1) ? null : reader.GetString(1),
				"@guids", string.Join(",", itemGuids.Select(g => g.ToString())));
			if (missingOrUnnamedEventName)
				foreach (KeyValuePair<Guid, string> name in names.Where(n => string.IsNullOrEmpty(n.Value)))
					Brareza.NS.Logging.EventLog.ReportWarning("The item " + name.Key.ToString("B") + " is missing or has no name.");
			return names;
		}
	}
}
