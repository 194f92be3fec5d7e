/*
 * Declares the key for a string lookup: a base guid, a string reference and a culture.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Summary description for IBrarezaStringLookup.
	/// </summary>
	[GuidAttribute("C81044A0-EC5A-4396-98B4-01FB2A335EC7")]
	public interface IBrarezaStringLookup
	{
		Guid BaseGuid { get; }
		string StringRef { get; }
		string Culture { get; }
	}
}
