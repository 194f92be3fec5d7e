using System;
using System.Collections;
using System.Globalization;
using System.Resources;
using Brareza.NS.Configuration;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// A resource reader over the strings of one class (by its guid) in one culture; derived readers load them in GetStrings.
	/// Text may be wrapped in a prefix and suffix (settings StringManglingPrefix/Suffix) to show untranslated text in the UI,
	/// except for names ending in NON_LOCALISED_SUFFIX.
	/// </summary>
	public abstract class StringResourceReaderBase : IResourceReader
	{
		protected const string NON_LOCALISED_SUFFIX = "_NonLocalised";

		private readonly CultureInfo _culture;
		private readonly Guid _classGuid;
		private Hashtable _strings;

		protected StringResourceReaderBase(CultureInfo culture, Type type)
		{
			_culture = culture ?? CultureInfo.InvariantCulture;
			_classGuid = type.GUID;
		}

		protected CultureInfo Culture
		{
			get { return _culture; }
		}

		protected Guid ClassGuid
		{
			get { return _classGuid; }
		}

		protected static string StringManglingPrefix
		{
			get { return NullIfEmpty(Core.Settings.GetString("StringManglingPrefix", null)); }
		}

		protected static string StringManglingSuffix
		{
			get { return NullIfEmpty(Core.Settings.GetString("StringManglingSuffix", null)); }
		}

		private static string NullIfEmpty(string s)
		{
			return string.IsNullOrEmpty(s) ? null : s;
		}

		/// <summary>
		/// The strings by name.
		/// </summary>
		protected abstract Hashtable GetStrings();

		public IDictionaryEnumerator GetEnumerator()
		{
			if (_strings == null)
				_strings = GetStrings() ?? new Hashtable();
			return _strings.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Close()
		{
			_strings = null;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
