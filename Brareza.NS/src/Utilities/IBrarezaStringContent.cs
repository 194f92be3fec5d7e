using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Summary description for IStringContentKey.
	/// </summary>
	[GuidAttribute("840C6716-F22F-4C01-BFA7-2263340385C1")]
	public interface IBrarezaStringContent : IBrarezaStringLookup
	{
		/// <summary>
		/// Adds the resolved text to the lookup key of base guid, string ref and culture.
		/// </summary>
		string	String { get; }
	}
}
