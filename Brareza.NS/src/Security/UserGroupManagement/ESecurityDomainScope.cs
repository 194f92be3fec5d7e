namespace Brareza.NS.Security.UserGroupManagement
{
	/// <summary>
	/// Summary description for SecurityDirectoryScope.
	/// </summary>
	public enum ESecurityDomainScope
	{
		/// <summary>
		/// The first member is 0, so the default scope is the local machine.
		/// </summary>
		SCOPE_LOCAL_MACHINE,
		SCOPE_CURRENT_DOMAIN
	}
}
