/*
 * Flags for what to clear; View is Store plus Scan, and Full adds Files.
 */
using System;
namespace Brareza.LogViewer.UI.Forms{
	[Flags]
	public enum EClear {
		None	= 0x00000000,
		Store	= 0x00000001,
		Scan	= 0x00000002,
		Files	= 0x00000004,
		
		View	= Store | Scan,
		Full	= Store | Scan | Files
	}
}
