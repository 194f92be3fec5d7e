namespace Brareza.NS.ContextManagement
{
	/// <summary>
	/// Identity a context can run under; Admin is the default because it is value 0.
	/// </summary>
	public enum ContextIdentity
	{
		/// <summary>
		/// Full administrator privledges
		/// </summary>
		Admin,

		/// <summary>
		/// Only Configure.Notification.Report permission
		/// </summary>
		Reporting,

		SYSTEM = Admin,
		Administrative = Admin,
		BrarezaPrimary = Admin,
		ServerInternal = Admin,
		DatabaseServer = Admin
	}
}
