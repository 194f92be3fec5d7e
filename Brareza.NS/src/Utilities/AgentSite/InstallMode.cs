namespace Brareza.NS.Utilities.AgentSite
{
	/// <summary>
	/// Summary description for InstallMode.
	/// </summary>
	internal enum InstallMode
	{
		/// <summary>
		/// Values follow declaration order from 0, so Add is the default.
		/// </summary>
		Add,
		AddConsole,
		Remove,
		RemoveConsole
	}
}
