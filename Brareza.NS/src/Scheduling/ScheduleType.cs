namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for ScheduleType.
	/// </summary>
	public enum ScheduleType
	{
		/// <summary>
		/// None is zero, so an unset schedule has no type.
		/// </summary>
		None = 0,
		Shared = 1,
		Custom = 2
	}
}
