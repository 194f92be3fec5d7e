namespace Brareza.SV.Constants
{
	/// <summary>
	/// Values of the after-running list; they are the values of the program's ActionAfterRun.
	/// </summary>
	public enum AfterRunClass
	{
		NotLoggedOn = 1,
		PromptUserToRestart = 2,
		LogOff = 3
	}
}
