using System;

namespace Brareza.SV.Constants
{
	/// <summary>
	/// Option flags of a package or task, stored in their XML as an integer.
	/// </summary>
	[Flags]
	public enum SVSettings
	{
		None = 0
	}
}
