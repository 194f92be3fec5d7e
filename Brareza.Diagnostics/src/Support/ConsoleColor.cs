/*
 * Packs console text attributes into one 16-bit value: bits 0–2 choose the foreground color and
 * bit 3 brightens it, bits 4–7 do the same for the background, and bits 14 and 15 add underline
 * and reverse video.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Permissions;
using System.Runtime.CompilerServices;

namespace Brareza.Diagnostics.Support
{
	// Color specifiers.
	[Flags]
	public enum ConsoleColor : short
	{
		Default			= Normal,

		Black			= 0x0000,
		Blue			= 0x0001,
		Green			= 0x0002,
		/// <summary>
		/// Mixed colors are unions of the primary bits: Cyan 0x3 is Blue|Green and Yellow 0x6 is
		/// Red|Green.
		/// </summary>
		Cyan			= 0x0003,
		Red			= 0x0004,
		Violet			= 0x0005,
		Yellow			= 0x0006,
		White			= 0x0007,
		Intensified	= 0x0008,
		Normal		= 0x0007,

		BlackBG		= 0x0000,
		BlueBG			= 0x0010,
		GreenBG		= 0x0020,
		CyanBG			= 0x0030,
		RedBG			= 0x0040,
		VioletBG		= 0x0050,
		YellowBG		= 0x0060,
		WhiteBG		= 0x0070,
		IntensifiedBG	= 0x0080,

		Underline		= 0x4000,
		ReverseVideo	= unchecked((short)0x8000)
	}
}
