using System;
using System.Collections.Generic;

namespace Brareza.NS.Utilities.DataAccessLayer
{
	/// <summary>
	/// Strings to store, each key (base guid, culture, reference) once: a later string for the same key replaces the earlier.
	/// </summary>
	public class UniqueDalStringSetList : List<DalStringSet>
	{
		private readonly Dictionary<string, int> _index = new Dictionary<string, int>(StringComparer.Ordinal);

		public UniqueDalStringSetList()
		{
		}

		public UniqueDalStringSetList(IEnumerable<IBrarezaStringContent> strings)
		{
			foreach (IBrarezaStringContent s in strings)
				AddUnique(new DalStringSet(s));
		}

		public static string GetKey(IBrarezaStringLookup lookup)
		{
			return lookup.BaseGuid.ToString("N") + "|" + lookup.Culture + "|" + lookup.StringRef;
		}

		public void AddUnique(DalStringSet set)
		{
			string key = GetKey(set);
			int at;
			if (_index.TryGetValue(key, out at))
				this[at] = set;
			else
			{
				_index.Add(key, Count);
				Add(set);
			}
		}
	}
}
