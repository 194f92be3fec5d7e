/*
 * Flag set for quoting; No is zero, and AutoDouble and AlwaysDouble pair a mode with Double.
 */
using System;

namespace Brareza.LogViewer.Utility
{
	[Flags]
	public enum QuoteType
	{
		No					= 0x00000000,
		Auto				= 0x00000001,
		Always				= 0x00000002,
		Double				= 0x00000004,
		Single				= 0x00000008,
		
		AutoDouble			= Auto | Double,
		AlwaysDouble		= Always | Double,
		
	}
}
