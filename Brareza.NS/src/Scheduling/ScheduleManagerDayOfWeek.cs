/*
 * Flags stored as a short with one bit per day, Sunday lowest. For example, Monday | Friday is
 * 0x0022.
 */
using System;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// ScheduleManagerDayOfWeek
	/// </summary>
	[Flags]
	public enum ScheduleManagerDayOfWeek : short
	{
		None		= 0x0000,

		Sunday		= 0x0001,
		Monday		= 0x0002,
		Tuesday		= 0x0004,
		Wednesday	= 0x0008,
		Thursday	= 0x0010,
		Friday		= 0x0020,
		Saturday	= 0x0040,
	}
}
