namespace Brareza.NS.Scheduling
{
	/// <summary>
	/// Summary description for TriggerTimeZoneSetting.
	/// </summary>
	public enum TriggerTimeZoneSetting
	{
		/// <summary>
		/// Undefined is zero, so an unset setting picks no time zone.
		/// </summary>
		Undefined = 0,
		UTC,
		Agent,
		Server
	}
}
