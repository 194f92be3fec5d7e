namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Status of a scheduled item.
	/// </summary>
	public enum ScheduledItemStatus {
		/// <summary>
		/// NotStarted is zero, so it is the default for an unset field.
		/// </summary>
		NotStarted,
		InProgress,
		Success,
		Fail
	}
}
