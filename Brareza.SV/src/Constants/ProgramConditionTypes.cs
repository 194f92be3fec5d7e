namespace Brareza.SV.Constants
{
	/// <summary>
	/// Values of the program-can-run list; they are the values of the program's RunRestriction.
	/// </summary>
	public enum ProgramConditionTypes
	{
		RestrictNone = 1,
		RestrictUser = 2,
		RestrictNoUser = 3
	}
}
