/*
 * Bit flags that combine with |. For example, WOL | GetClientConfig is 0x0003.
 */
using System;

namespace Brareza.NS.PowerManagement
{
	[Flags]
	public enum Commands
	{
		None					= 0x0000,
		WOL						= 0x0001,
		GetClientConfig			= 0x0002,
		SendBasicInventory		= 0x0004,
		WOLMulticast			= 0x0008
	}
}
