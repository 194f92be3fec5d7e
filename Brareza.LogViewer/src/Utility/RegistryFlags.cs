using System;

namespace Brareza.LogViewer.Utility
{
	[Flags]
	public enum RegistryFlags
	{
		None		= 0x0000,
		/// <summary>A failing read or write is ignored: reads give the default.</summary>
		Optional	= 0x0001
	}
}
