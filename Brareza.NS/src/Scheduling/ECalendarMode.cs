using System;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// ECalendarMode indicates whether an item can be loaded synchronously, async or not at all.
	/// </summary>
	[Flags]
	public enum ECalendarMode
	{
		/// <summary>
		/// The item cannot be loaded by the calendar
		/// </summary>
		None = 0x0000,

		/// <summary>
		/// Disable the loading of this item by the Calendar
		/// </summary>
		Disabled = 0x0001,

		/// <summary>
		/// Allow the calendar to load this item synchronously
		/// </summary>
		Sync = 0x0002,

		/// <summary>
		/// Allows the calendar to load this item async
		/// </summary>
		Async = 0x0004	
	}
}
