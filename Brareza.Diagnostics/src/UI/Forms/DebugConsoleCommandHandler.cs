namespace Brareza.Diagnostics.UI.Forms
{
	/// <summary>
	/// Handles a command typed into the debug console that the console does not know itself.
	/// </summary>
	public delegate void DebugConsoleCommandHandler(string command);
}
