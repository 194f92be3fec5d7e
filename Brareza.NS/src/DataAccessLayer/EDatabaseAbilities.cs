using System;

namespace Brareza.NS.DataAccessLayer
{
	/// <summary>
	/// Flags enum, so abilities combine with bitwise OR; None must stay 0 so that an unset value
	/// means no abilities.
	/// </summary>
	[Flags]
	internal enum EDatabaseAbilities
	{
		/// <summary>
		/// No abilities, default
		/// </summary>
		None = 0,

		/// <summary>
		/// Support for table parameter types, 2008+, provider agnostic
		/// </summary>
		TableParameter = 1
	}
}
