namespace Brareza.NS.Utilities.AgentSite
{
	/// <summary>
	/// Summary description for UpgradeMode.
	/// </summary>
	internal enum UpgradeMode 
	{
		/// <summary>
		/// Overwrite is 0 and so is the default.
		/// </summary>
		Overwrite,
		Ignore,
		Update
	}
}
