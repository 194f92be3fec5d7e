using Brareza.Profiling.CodeProfiling;
using System;
using System.Linq;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Manager responsible for the access to user security information
	/// </summary>
	[Obsolete("Not used, will be removed - obsoletion date 03/24/2015")]
	public static class SecurityUserManager
	{
		/// <summary>
		/// Gets the number of builtin users.
		/// </summary>
		/// <returns>The number of builtin users</returns>
		public static int GetBuiltinUserCount()
		{
			// The privilege check comes before the lookup, so a caller without view-security
			// rights fails before any trustee data is read.
			SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ViewSecurity);
			return SecurityTrusteeManager.GetBuiltinUserCount();
		}

		/// <summary>
		/// Gets the builtin users.
		/// </summary>
		/// <returns>An array of SIDs.</returns>
		public static string[] GetBuiltinUsers()
		{
			SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ViewSecurity);
			return SecurityTrusteeManager.GetBuiltinUsers();
			
		}

		/// <summary>
		/// Gets the current user's local group membership sids.
		/// </summary>
		/// <returns>A list of local group's SIDs the user is a member of.</returns>
		public static string[] GetCurrentUserLocalGroupMembershipSids()
		{
			// The profiler may return null, so every use of cp below is guarded; disposal at the
			// end of the using block closes the profiling scope even when an exception is thrown.
			using (CodeProfiler cp = CodeProfiler.StartProfiling("SecurityUserManager", "GetCurrentUserLocalGroupMembershipSids"))
			{
				// Get and verify the user token.
				string userToken = SecurityContextManager.GetTokenUserFromContext();
				// An empty token is treated like a missing one, because both mean the security
				// context has not been set for this call.
				if (string.IsNullOrEmpty(userToken))
					throw new Exception("Unable to get a list of the user's current local group memberships. The security context has not been set.");

				// The token is attached only after it has been validated, so the profiling record
				// never holds a null or empty token.
				if (cp != null)
					CodeProfiler.Attach(cp, "userToken", userToken);

				// Get a list of the user's local group memberships.
				return SecurityCache.GetCachedLocalGroupMemberships(userToken).ToArray();
			}
		}

		/// <summary>
		/// Get a trustee name for specified security identifier. Currently the scope argument is ignored.
		/// </summary>
		/// <param name="scope">A trustee scope</param>
		/// <param name="trustee">A trustee</param>
		/// <returns>A conventionally formated user name</returns>
		public static string LookupName(string scope, Trustee trustee)
		{
			SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ViewSecurity);
			return SecurityTrusteeManager.GetName(scope, trustee);
		}

		/// <summary>
		/// Gets the user security identifier based on a user name or account. Currently the scope argument is ignored.
		/// </summary>
		/// <param name="scope">A trustee scope</param>
		/// <param name="type">Must be null</param>
		/// <param name="name">A conventionally formatted name</param>
		/// <returns>The user trustee token.</returns>
		public static Trustee LookupTrustee(string scope, string type, string name)
		{
			// The scope and type arguments are passed on unchanged to the trustee manager.
			SecurityUtilities.PrivilegeCheck(SecurityPrivilegeConstant.ViewSecurity);
			return SecurityTrusteeManager.GetTrustee(scope, type, name);
		}

	}
}
