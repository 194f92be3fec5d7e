/*
 * Defines plain data carriers for localized strings. DalString keys a string by its lowercased
 * reference and culture name. DalStringSet adds a base guid and resolves its culture through the
 * localization culture chain. DalStringLookup holds a lookup triple, and StringRow maps two result
 * columns. DalString and DalStringSet both expose their key through IBrarezaStringLookup but
 * compare differently: DalString ignores the base guid, while IsSameKey compares all three parts.
 */
using System;
using System.Globalization;
using Brareza.Common;
using Attributes = Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Utilities.DataAccessLayer
{
	public class DalString : IBrarezaStringLookup
	{
		public readonly string StringRef;
		public readonly string Culture;
		public readonly string String;

		public DalString(string stringRef, CultureInfo culture, string str)
		{
			// Lowercasing uses current-culture rules, so references that differ only in case
			// become the same key; a null stringRef throws here.
			StringRef = stringRef.ToLower();
			// A null culture falls back to the current UI culture's name, whereas the string
			// overload below maps a null culture to the empty string instead.
			Culture = culture != null ? culture.Name : CultureInfo.CurrentUICulture.Name;
			String = str;
		}
		public DalString(string stringRef, string culture, string str)
		{
			StringRef = stringRef.ToLower();
			Culture = culture ?? "";
			String = str;
		}
		public override bool Equals(object obj)
		{
			
			// Equality compares against any IBrarezaStringLookup, not only DalString, and ignores
			// BaseGuid and String.
			var other = obj as IBrarezaStringLookup;
			return other != null && (other.Culture.Equals(Culture) && other.StringRef.Equals(StringRef));
		}

		public override int GetHashCode()
		{
			return HashCodeCombiner.Combine(Culture.GetHashCode(), StringRef.GetHashCode());
		}
		#region Interface Implementations

		/// <summary>
		/// Through the interface a DalString reports Guid.Empty as its base guid, so it carries no
		/// owning item.
		/// </summary>
		Guid IBrarezaStringLookup.BaseGuid { get { return Guid.Empty; } }
		string IBrarezaStringLookup.StringRef { get { return StringRef; } }
		string IBrarezaStringLookup.Culture { get { return Culture; } }
		#endregion
	}

	public class DalStringSet : IBrarezaStringContent, IBrarezaStringLookup
	{
		public Guid BaseGuids;
		public string StringRefs;
		public string Cultures;
		public string Strings;


		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining),
		 System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public DalStringSet(BrarezaString str) : this(str.BaseGuid, str.CultureInfo, str.StringRef, str.String) { }

		public DalStringSet(Guid baseGuid, CultureInfo culture, string stringRef, string text)
		{
			BaseGuids = baseGuid;
			StringRefs = stringRef;
			// The string stored is the first entry of the localization chain for the culture, and
			// the empty-string default keeps Cultures non-null when the chain has no entry.
			Cultures = CultureChain.GetFirst(culture ?? CultureInfo.CurrentUICulture, ECultureChain.Localization, string.Empty /* Never return a null string if first value does not exist */);
			Strings = text;
		}

		/// <summary>
		/// CultureInfo.GetCultureInfo throws on a null or unknown culture name, so unlike DalString
		/// this overload has no null fallback.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining),
		 System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public DalStringSet(Guid baseGuid, string culture, string stringRef, string text) : this(baseGuid, CultureInfo.GetCultureInfo(culture), stringRef, text) { }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining),
		 System.Runtime.TargetedPatchingOptOut("Performance critical")]
		public DalStringSet(IBrarezaStringContent item) : this(item.BaseGuid, item.Culture, item.StringRef, item.String) { }

		public override string ToString()
		{
			return "[" + StringKey() + "]=[" + Strings + "]";
		}

		public bool IsSameKey(IBrarezaStringLookup other)
		{
			if (other == null) return false;
			// String == is ordinal and case-sensitive, so all three parts must match exactly,
			// including the base guid.
			return BaseGuids == other.BaseGuid && Cultures == other.Culture && StringRefs == other.StringRef;
		}

		public string StringKey()
		{
			return UniqueDalStringSetList.GetKey(this);
		}
		#region Interface Implementations
		string IBrarezaStringContent.String => Strings;
		Guid IBrarezaStringLookup.BaseGuid => BaseGuids;
		string IBrarezaStringLookup.StringRef => StringRefs;
		string IBrarezaStringLookup.Culture => Cultures;
		#endregion
	}

	public class DalStringLookup
	{
		public Guid BaseGuids;
		public string StringRefs;
		public string Cultures;

		/// <summary>
		/// Like DalString, a missing CultureInfo falls back to the current UI culture name, but no
		/// chain resolution is applied here.
		/// </summary>
		public DalStringLookup(BrarezaString str) : this(str.BaseGuid, str.StringRef, str.CultureInfo != null ? str.CultureInfo.Name : CultureInfo.CurrentUICulture.Name) { }

		public DalStringLookup(Guid baseGuid, string stringRef, string culture)
		{
			BaseGuids = baseGuid;
			StringRefs = stringRef;
			Cultures = culture;
		}
	}

	public class StringRow
	{
		/// <summary>
		/// Result columns bind by position: column 0 fills BaseGuid and column 1 fills
		/// LocalizedString.
		/// </summary>
		[Attributes.ColumnNumber(0)] public Guid BaseGuid;
		[Attributes.ColumnNumber(1)] public string LocalizedString;
	}
}
