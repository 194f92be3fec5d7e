using System;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Monthly values to match scheduler monts
	/// </summary>
	[Flags, Serializable()]
	public enum MonthOfYear : short
	{
		/// <summary>
		/// Months are bits from January = 0x0001 to December = 0x0800, and All = 0x0FFF is all
		/// twelve OR-ed together.
		/// </summary>
		None		= 0x0000, //Same as never

		January		= 0x0001,
		February	= 0x0002,
		March		= 0x0004,
		April		= 0x0008,
		May			= 0x0010,
		June		= 0x0020,

		July		= 0x0040,
		August		= 0x0080,
		September	= 0x0100,
		October		= 0x0200,
		November	= 0x0400,
		December	= 0x0800,

		// Same as every month
		All			=  0x0FFF
	}
}
