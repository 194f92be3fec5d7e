namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for ScheduledItemType.
	/// </summary>
	public enum ScheduledItemType
	{
		/// <summary>
		/// Event is zero, so an unset value is Event.
		/// </summary>
		Event = 0,
		Period = 1
	}
}
