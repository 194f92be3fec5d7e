/*
 * Finds, validates, parses and joins GUID values. Text scanning runs AnyGuidRegex over the input
 * and sends each match through Str2Guid, which relies on TryParse. TryParse first checks the shape
 * with LooksLikeGuid, then parses braced 38-character text with the ole32 CLSIDFromString call and
 * other forms with the Guid constructor. The Glue and ToString overloads turn collections back
 * into delimited text, and SplitAsList reads such text back into a list. The regex fields are
 * built once when the class is initialized and are shared by all callers.
 */
using System.Runtime.InteropServices;
namespace Brareza.Diagnostics.Utility {
	using System;
	using System.IO;
	using System.Text;
	using System.Linq;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Globalization;
    using System.Collections.Concurrent;

    public static class GuidOps {
		#region Regex string
		/// <summary>
		/// The pattern strings are public and writable, but each Regex below is built from them
		/// when the type is initialized, so changing a pattern string later does not change any
		/// Regex object.
		/// </summary>
		public static string Guid32Pattern = @"([0-9a-fA-F]{32})";
		public static string Guid36Pattern = @"([0-9a-fA-F]){8}(-([0-9a-fA-F]){4}){3}-([0-9a-fA-F]){12}";
		public static string Guid38Pattern = @"{([0-9a-fA-F]){8}(-([0-9a-fA-F]){4}){3}-([0-9a-fA-F]){12}}";

		/// <summary>
		/// Multiline makes ^ and $ match at line ends, so this accepts a line holding exactly one
		/// GUID in 8-4-4-4-12 form. The conditional (?(1)}) requires a closing brace only when
		/// group 1 captured an opening one, so "{...}" and the bare form pass but a lone brace does
		/// not.
		/// </summary>
		public static string GuidSingleRegexPattern = @"^({)?([0-9a-fA-F]){8}(-([0-9a-fA-F]){4}){3}-([0-9a-fA-F]){12}(?(1)})$";
		public static readonly Regex GuidSingleRegex = new Regex(
			GuidSingleRegexPattern, RegexOptions.Multiline | RegexOptions.Compiled);

		public static string GuidRegexPattern = @"({)?([0-9a-fA-F]){8}(-([0-9a-fA-F]){4}){3}-([0-9a-fA-F]){12}(?(1)})";
		public static string GuidNoBracesRegexPattern = @"([0-9a-fA-F]){8}(-([0-9a-fA-F]){4}){3}-([0-9a-fA-F]){12}";
		/// <summary>
		/// Finds dashed GUIDs anywhere in the text, with or without a matching brace pair around
		/// them.
		/// </summary>
		public static readonly Regex Guid3638Regex = new Regex(
			GuidRegexPattern, RegexOptions.Multiline | RegexOptions.Compiled);
		
		/// <summary>
		/// Tries 32 plain hex digits first and then the dashed 36-character form, so a braced GUID
		/// in text matches as its inner 36 characters. This initializer reads Guid32Pattern and
		/// GuidNoBracesRegexPattern, which must stay declared above it because static fields are
		/// initialized in textual order.
		/// </summary>
		public static readonly Regex AnyGuidRegex = new Regex(
			$"({Guid32Pattern})|({GuidNoBracesRegexPattern})", RegexOptions.Multiline | RegexOptions.Compiled);
		/// <summary>
		/// Refers to the same Regex instance as AnyGuidRegex, and must stay below that field or it
		/// would be captured while still null.
		/// </summary>
		public static readonly Regex GuidRegex = AnyGuidRegex;
		
		public static readonly Regex GuidNoBracesRegex = new Regex(
			GuidNoBracesRegexPattern, RegexOptions.Multiline | RegexOptions.Compiled);
		public static readonly Regex Guid32Regex = new Regex(
			Guid32Pattern, RegexOptions.Multiline | RegexOptions.Compiled);
		public static readonly Regex Guid36Regex = new Regex(
			Guid36Pattern, RegexOptions.Multiline | RegexOptions.Compiled);
		public static readonly Regex Guid38Regex = new Regex(
			Guid38Pattern, RegexOptions.Multiline | RegexOptions.Compiled);
		#endregion
		#region FirstGuid - search first valid GUID in passed text
		/// <summary>
		/// Returns the first match that parses, or Guid.Empty when nothing matches. A first match
		/// that fails TryParse also yields Guid.Empty, without trying later matches. A null sText
		/// makes Regex.Match throw ArgumentNullException.
		/// </summary>
		public static Guid FirstGuid(string sText) {
			var m = GuidRegex.Match(sText);
			return m.Success ? Str2Guid(m.Value) : Guid.Empty;
		}
		#endregion
		#region AllGuids - search all valid GUIDs in passed text
		/// <summary>
		/// Defaults to dropping Guid.Empty and any GUID the collection already holds.
		/// </summary>
		public static T AllGuids<T>(T collectionToFill, string textToParse) where T:class, ICollection<Guid> {
			return AllGuids(collectionToFill, textToParse, true, true);
		}
		public static T AllGuids<T>(T collectionToFill, string textToParse, bool skipEmpty, bool skipDuplicates) where T:class, ICollection<Guid> {
			if (collectionToFill == null)
				throw new ArgumentNullException(nameof(collectionToFill));
			if (string.IsNullOrEmpty(textToParse))
				return collectionToFill;
			// The query is lazy, so each Contains check runs after the previous item was added;
			// this also catches a GUID repeated within the same text. Matches that fail to parse
			// become Guid.Empty, so skipEmpty drops them too, and with skipEmpty false they are
			// added as Guid.Empty.
			var matches = AnyGuidRegex.Matches(textToParse)
				.Cast<Match>().Select(m => Str2Guid(m.Value, Guid.Empty))
				.Where(guid => (!skipEmpty || guid != Guid.Empty) && (!skipDuplicates || !collectionToFill.Contains(guid)));
			foreach (var guid in matches)
				collectionToFill.Add(guid);
			return collectionToFill;
		}
		/// <summary>
		/// The HashSet plus both skip flags leave each distinct non-empty GUID in the result once.
		/// </summary>
		public static HashSet<Guid> AllGuids(string textToParse) {
			var hash = new HashSet<Guid>();
			AllGuids(hash, textToParse);
			return hash;
		}
		public static HashSet<Guid> AllFileGuids(string fileName) {
			if (fileName == null)
				throw new ArgumentNullException(nameof(fileName));
			var hash = new HashSet<Guid>();
			// The file is scanned one line at a time, so a GUID broken across a line break is not
			// found. Every line adds to the same set.
			using (var sr = new StreamReader(fileName)) {
				while (!sr.EndOfStream) {
					var textLine = sr.ReadLine();
					AllGuids(hash, textLine);
				}
			}
			return hash;
		}
		#endregion
		#region Choose first non-empty
		/// <summary>
		/// Returns the first argument that is not Guid.Empty, so Choose(Guid.Empty, x, y) gives x.
		/// With no arguments, or only empty ones, the result is Guid.Empty.
		/// </summary>
		public static Guid Choose(params Guid[] arGuids) {
			foreach(var guid in arGuids)
				if(IsNotEmpty(guid))
					return guid;
			return Guid.Empty;
		}
		#endregion
		#region LooksLikeGuid
		/// <summary>
		/// Checks the half-open range [from, from+len) for hex digits, and the caller must keep
		/// that range inside the string. Letters are upper-cased with the invariant culture, so a-f
		/// and A-F both pass.
		/// </summary>
		private static bool IsGuidChars(string s, int from, int len) {
			for (var i=from; i<from+len; i++) {
				char c = s[i];
				if (c >= '0' && c <= '9') continue;
				c = char.ToUpper(c, CultureInfo.InvariantCulture);
				if (c >= 'A' && c <= 'F') continue;
				return false;
			}
			return true;
		}
		/// <summary>
		/// A cheap shape check before any parsing, accepting three layouts. The first is 32 hex
		/// digits; the second is the 36-character 8-4-4-4-12 form with dashes at 8, 13, 18 and 23.
		/// The third is that form in braces, which shifts each dash one place right and puts the
		/// braces at 0 and 37. Null and any other length return false.
		/// </summary>
		public static bool LooksLikeGuid(string s) {
			if (s == null)
				return false;
			switch (s.Length) {
			case 32:
				return IsGuidChars(s, 0, 32);
			case 36:
				if (s[8] != '-' || s[13] != '-' || s[18] != '-' || s[23] != '-')
					return false;
				return IsGuidChars(s, 0, 8) &&
						IsGuidChars(s, 9, 4) &&
						IsGuidChars(s, 14, 4) &&
						IsGuidChars(s, 19, 4) &&
						IsGuidChars(s, 24, 12);
			case 38:
				if (s[0] != '{' || s[9] != '-' || s[14] != '-' || s[19] != '-' || s[24] != '-' || s[37] != '}')
					return false;
				return IsGuidChars(s, 1, 8) &&
						IsGuidChars(s, 10, 4) &&
						IsGuidChars(s, 15, 4) &&
						IsGuidChars(s, 20, 4) &&
						IsGuidChars(s, 25, 12);
			default:
				return false;
			}
		}
		#endregion LooksLikeGuid
		#region TryParse - parse GUID from string, with error handling
		// FORMATDETAILED   0x00000000-0000-0000-0000-000000000000<EOS>
		// FORMATDEFAULT    00000000-0000-0000-0000-000000000000<EOS>
		// FORMATID         000000000000000000000000000000000000<EOS>
		// FORMATBRACES     {00000000-0000-0000-0000-000000000000}<EOS>
		////http://msdn2.microsoft.com/en-us/library/aa373931.aspx
		////HRESULT CLSIDFromString(LPCOLESTR lpsz, LPCLSID pclsid);

		[DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
		public static extern int CLSIDFromString(string sz, out Guid clsid);
		/// <summary>
		/// g stays Guid.Empty whenever the shape check fails.
		/// </summary>
		public static bool TryParse(string s, out Guid g) {
			g = Guid.Empty;
			if (!LooksLikeGuid(s))	// is it guid?
				return false;
			int len = s.Length;
			// Braced text goes to CLSIDFromString, where a return value of 0 (S_OK) means success.
			// This path needs ole32.dll to be loadable.
			if (len == 38) { // braces
				return CLSIDFromString(s, out g) == 0;
			} else {
				// The 32- and 36-character forms go to the Guid constructor. Any exception it
				// throws is swallowed and reported as false.
				try {	// .NET cases (liberal)
					g = new Guid(s);
					return true;
				} catch {}
				return false;
			}
		}
		public static bool IsGuid(string s) {
			return TryParse(s, out Guid g);
		}
		#endregion
		#region IsNotEmpty
		public static bool IsNotEmpty(Guid guid) {
			return guid != Guid.Empty;
		}
		/// <summary>
		/// False both for text that does not parse and for text that parses to Guid.Empty.
		/// </summary>
		public static bool IsNotEmpty(string s) {
			return Str2Guid(s) != Guid.Empty;
		}
		#endregion
		#region Conversions
		public static Guid Str2Guid(string s, Guid d) {
			return TryParse(s, out var gd) ? gd : d;
		}
		public static Guid Str2Guid(string s) {
			return Str2Guid(s, Guid.Empty);
		}
		/// <summary>
		/// A boxed Guid is returned as is. Any other non-null value is turned into text by
		/// StringOps.ToString and parsed with d as fallback, and null returns d.
		/// </summary>
		public static Guid Obj2Guid(object v, Guid d) {
			if (v != null) {
				if (v is Guid)
					return (Guid) v;
				return Str2Guid(StringOps.ToString(v), d);
			}
			return d;
		}
		public static Guid Obj2Guid(object v) {
			return Obj2Guid(v, Guid.Empty);
		}
		#endregion
		#region ToGuid, LowPart - Conversions
		/// <summary>
		/// Builds a GUID from two 64-bit halves. The low 32 bits of a become the first field, bits
		/// 32-47 the second and bits 48-63 the third. The eight bytes of b, in BitConverter's
		/// machine byte order, fill the last eight bytes. For example, a = 0x0003000200000001 gives
		/// fields 1, 2 and 3.
		/// </summary>
		public static Guid ToGuid(ulong a, ulong b) {
			var b2 = BitConverter.GetBytes(b);
			return new Guid((int) (a & 0xFFFFFFFF), (short) (a >> 32), (short) (a >> 48), b2);
		}
		/// <summary>
		/// Reads bytes 8-15 of the GUID as an unsigned 64-bit value in machine byte order, so
		/// LowPart(ToGuid(a, b)) returns b on the same machine.
		/// </summary>
		public static ulong LowPart(Guid guid) {
			var ar = guid.ToByteArray();
			return BitConverter.ToUInt64(ar, 8);
		}
		#endregion
		#region Glue - for DB and spHelpers
		/// <summary>
		/// Joins with commas, using the default 36-character lowercase form of each GUID. The
		/// capacity reserves 39 characters per item plus one spare item, and an empty list gives an
		/// empty string.
		/// </summary>
		public static string ToString(IList<Guid> gc) {
			var sep = false;
			var buf = new StringBuilder((gc.Count + 1) * 39);
			foreach(var item in gc) {
				if (sep)
					buf.Append(',');
				buf.Append(item.ToString());
				sep = true;
			}
			return buf.ToString();
		}
		public static string ToString(IEnumerable<Guid> gc) {
			var sep = false;
			var buf = new StringBuilder();
			foreach(var item in gc) {
				if (sep)
					buf.Append(',');
				buf.Append(item.ToString());
				sep = true;
			}
			return buf.ToString();
		}
		/// <summary>
		/// Appending a Guid as an object uses its default ToString, the 36-character dashed form.
		/// </summary>
		public static string Glue(IList<Guid> guids, char delimiter) {
			var buf = new StringBuilder(guids.Count * 40);
			for(var i=0; i<guids.Count; i++) {
				if (i > 0) buf.Append(delimiter);
				buf.Append(guids[i]);
			}
			return buf.ToString();
		}
		public static string Glue(ICollection<Guid> guids, char delimiter) {
			var buf = new StringBuilder(guids.Count * 40);
			var first = true;
			foreach(var guid in guids) {
				if (first)
					first = false;
                else
                    buf.Append(delimiter);
				buf.Append(guid);
			}
			return buf.ToString();
		}
		// At most limit guids; with markTruncated a longer collection ends with "..." after them.
		public static string Glue(ICollection<Guid> guids, char delimiter, int limit, bool markTruncated) {
			// guids.Take returns an IEnumerable, so this call binds to the IEnumerable overload of
			// Glue. With limit 0, markTruncated set and a non-empty collection, the result is the
			// delimiter followed by "...".
			var text = Glue(guids.Take(limit), delimiter);
			return markTruncated && guids.Count > limit ? text + delimiter + "..." : text;
		}
		/// <summary>
		/// format goes to Guid.ToString, so "N" gives 32 bare digits and "B" adds braces. The
		/// delimiter may be any string.
		/// </summary>
		public static string Glue(ICollection<Guid> guids, string format, string delimiter) {
			var buf = new StringBuilder(guids.Count * (delimiter.Length + 40));
			var first = true;
			foreach (var guid in guids) {
				if (first)
					first = false;
                else
                    buf.Append(delimiter);
				buf.Append(guid.ToString(format));
			}
			return buf.ToString();
		}
		/// <summary>
		/// Holds the list's own monitor while joining, which excludes only writers that lock the
		/// same list object.
		/// </summary>
		public static string GlueLockSource(IList<Guid> guids, char delimiter) {
			lock(guids)
				return Glue(guids, delimiter);
		}
		public static string Glue(IEnumerable<Guid> guids, char delimiter) {
			var buf = new StringBuilder(1024);
			var first = true;
			foreach(var guid in guids) {
				if (first)
					first = false;
                else
                    buf.Append(delimiter);
				buf.Append(guid);
			}
			return buf.ToString();
		}
		/// <summary>
		/// Each GUID is wrapped in single quotes, so two GUIDs with ',' give 'g1','g2'.
		/// </summary>
		public static string GlueSingleQuoted(ICollection<Guid> guids, char delimiter) {
			var buf = new StringBuilder(guids.Count * 40);
			var first = true;
			foreach(var guid in guids) {
				if (first)
					first = false;
                else
                    buf.Append(delimiter);
				buf.Append("'" + guid + "'");
			}
			return buf.ToString();
		}

		public static string GlueSingleQuoted(ICollection<Guid> guids, string format, string delimiter) {
			var buf = new StringBuilder(guids.Count * (delimiter.Length + 40));
			var first = true;
			foreach (var guid in guids) {
				if (first)
					first = false;
                else
                    buf.Append(delimiter);
				buf.Append("'" + guid.ToString(format) + "'");
			}
			return buf.ToString();
		}
        #endregion

		/// <summary>
		/// The guids of a delimited list, in order; with skipInvalid, entries that are not guids are left out, else they throw.
		/// </summary>
		public static List<Guid> SplitAsList(string text, bool skipInvalid, char delimiter) {
			var list = new List<Guid>();
			if (string.IsNullOrEmpty(text))
				return list;
			// Each entry is trimmed, and blank entries are skipped even when skipInvalid is false,
			// so "a, ,b" with GUIDs a and b yields two items. Accepted entries may use any form
			// TryParse accepts.
			foreach (var part in text.Split(delimiter)) {
				var s = part.Trim();
				if (s.Length == 0)
					continue;
				if (TryParse(s, out var guid))
					list.Add(guid);
				else if (!skipInvalid)
					throw new FormatException("Not a guid: " + s);
			}
			return list;
		}
	}
}
