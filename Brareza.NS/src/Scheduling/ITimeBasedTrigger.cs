namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for ITimeBasedTrigger.
	/// </summary>
	public interface ITimeBasedTrigger
	{
		/// <summary>
		/// Gives the time-based settings for this trigger.
		/// </summary>
		TriggerByTimeInfoBase TriggerByTimeInfo {get;}
	}
}
