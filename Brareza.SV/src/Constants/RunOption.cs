namespace Brareza.SV.Constants
{
	/// <summary>
	/// The run options a task page offers.
	/// </summary>
	public enum RunOption
	{
		Manual,
		Scheduled,
		Available,
		ScheduledAndManual
	}
}
