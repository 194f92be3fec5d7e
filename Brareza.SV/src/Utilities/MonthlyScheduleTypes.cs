namespace Brareza.SV.Utilities
{
	public enum MonthlyScheduleTypes
	{
		None,
		MonthDayBasis,
		WeekDayBasis
	}
}
