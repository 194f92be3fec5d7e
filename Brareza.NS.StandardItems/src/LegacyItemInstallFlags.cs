/*
 * Obsolete bit flags that choose which item parts to install.
 */
using System;

namespace Brareza.NS.StandardItems
{
	[Flags]
	[Serializable]
	[Obsolete("This code is unused.")]
	public enum LegacyItemInstallFlags
	{
		None = 0x0, 
		Reports = 0x1,
		Packages = 0x02,
		Policies = 0x4,
		/// <summary>
		/// All combines the three bits, which gives 0x7.
		/// </summary>
		All = Reports | Packages | Policies
	}
}
