/*
 * Bit flags for resize steps; power-of-two values let them combine.
 */
using System;
namespace Brareza.Common.UI.Controls
{ 
	[Flags]
	public enum ResizeAction : int
	{ 
		EnsureMinWidth = 0x01,
		MakeSameWidth = 0x02,
		MakeOptimalWidth = 0x04
	}
}
