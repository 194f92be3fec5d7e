namespace Brareza.SV.Utilities
{
	/// <summary>
	/// Trigger types of a schedule XML (Trigger/@Type); -1 is "as soon as possible".
	/// </summary>
	public enum SWDScheduleTypes
	{
		ASAP = -1,
		Once = 0,
		Daily = 1,
		Weekly = 2,
		Monthly = 3,
		AtStartup = 6,
		AtLogon = 7
	}
}
