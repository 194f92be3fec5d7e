using System.Security;

namespace Brareza.NS.Security
{
	/// <summary>
	/// This class provides static access to a number of Security Trustee
	/// manipulations.	
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	//<summary locid="TrusteeManipulations">Trustee manipulation.</summary>
	//<access level="external" product="4023.C#.1"/>
	public static class SecurityGroupManager
	{
		/// <summary>
		/// Returns the number of known builtin groups.  This is the number of entries in the
		/// array returned by <see cref="M:Brareza.NS.Security.SecurityGroupManager.GetBuiltinGroups"/>.
		/// </summary>
		public static int GetBuiltinGroupCount()
		{
			// Each call checks the view-security privilege before delegating to
			// SecurityTrusteeManager.
			SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ViewSecurity);
			// The count matches the length of GetBuiltinGroups, and both require the same
			// privilege.
			return SecurityTrusteeManager.GetBuiltinGroupCount();
		}

		/// <summary>
		/// Returns a list of builtin group names
		/// </summary>
		public static string[] GetBuiltinGroups()
		{
			SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ViewSecurity);
			return SecurityTrusteeManager.GetBuiltinGroups();
		}

		/// <summary>
		/// Obtains a name for this <see cref="T:Brareza.NS.Security.Trustee"/> in the context of the
		/// specified scope.  
		/// </summary>
		public static string LookupName(string scope, Trustee trustee)
		{
			// The scope decides how the name is resolved, so the same trustee may give different
			// names in different scopes.
			SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ViewSecurity);
			return SecurityTrusteeManager.GetName(scope, trustee);
		}

		/// <summary>
		/// Obtains a Trustee object given its name, scope and type.
		/// </summary>
		public static Trustee LookupTrustee(string scope, string type, string name)
		{
			SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ViewSecurity);
			// Scope, type and name are passed through unchanged, and handling of unknown values is
			// left to SecurityTrusteeManager.
			return SecurityTrusteeManager.GetTrustee(scope, type, name);
		}
	}
}
