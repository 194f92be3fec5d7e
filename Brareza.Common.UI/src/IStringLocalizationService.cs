/*
 * Contract for looking up localized strings by key, singly or as a whole dictionary, with or
 * without an explicit culture.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Brareza.Common.UI
{
	[Guid("B67870E2-4714-4152-A877-F74859575E3E")]
	public interface IStringLocalizationService
	{
		string this[string key] { get; }
		string this[string key, CultureInfo locale] { get; }

		StringDictionary GetStringDictionary();
		StringDictionary GetStringDictionary(CultureInfo locale);
	}
}
