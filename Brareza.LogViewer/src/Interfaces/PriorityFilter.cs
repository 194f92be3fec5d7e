/*
 * Severity bits; All is 0x1F, so it leaves out Debug, which is 0x20.
 */
using System;

namespace Brareza.LogViewer.Interfaces{
	[Flags]
	public enum PriorityFilter{
		All				= 0x0000001F,
		None			= 0x00000000,

		Errors			= 0x00000001,
		Warnings		= 0x00000002,
		Informational	= 0x00000004,
		Trace			= 0x00000008,
		Verbose			= 0x00000010,
		Debug			= 0x00000020
	}
}
