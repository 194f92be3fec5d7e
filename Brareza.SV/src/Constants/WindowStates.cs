namespace Brareza.SV.Constants
{
	/// <summary>
	/// Values of the starting-window list; they are the values of the program's StartWindow.
	/// </summary>
	public enum WindowStates
	{
		Normal = 1,
		HiddenState = 2,
		Minimized = 3,
		Maximized = 4
	}
}
