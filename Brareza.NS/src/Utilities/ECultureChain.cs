using System;

namespace Brareza.NS.Utilities
{
	/// <summary>
	/// Determines how cultures are searched in fallback chain.
	/// </summary>
	[Flags]
	internal enum ECultureChain
	{
		/// <summary>
		/// No munging.  Items are accessed directly.
		/// </summary>
		None = 0x0,

		/// <summary>
		/// Search on culture includes chain, bit zeroed out.
		/// </summary>
		Search = 0x1,

		/// <summary>
		/// Search on culture includes all bits zeroed out.
		/// </summary>
		Localization = 0x2
	}
}
