using System;

namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// The various time context options for a schedule.
	/// </summary>
	[Serializable]
	public enum ScheduleTimeContext
	{
		/// <summary>
		/// The values are explicit, so stored values keep their meaning if members are reordered.
		/// </summary>
		Server = 0,
		Client = 1,
		UTC = 2
	}
}
