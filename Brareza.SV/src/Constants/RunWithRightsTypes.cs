namespace Brareza.SV.Constants
{
	/// <summary>
	/// Values of the run-with-rights list; they are the values of the program's ExecutionContext.
	/// </summary>
	public enum RunWithRightsTypes
	{
		System = 1,
		CurrentUser = 2,
		SpecifiedUser = 3
	}
}
