namespace Brareza.SV.Utilities
{
	public enum WeeksOfMonth
	{
		None = 0,
		First = 1,
		Second = 2,
		Third = 3,
		Fourth = 4,
		Last = 5
	}
}
