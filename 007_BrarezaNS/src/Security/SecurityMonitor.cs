using System;

namespace Brareza.NS.Security
{
	// Whether permission and privilege demands apply to the running code.
	public static class SecurityMonitor
	{
		// True when the thread has no user security context: server code acting for itself.
		public static bool IsBypassingDemands
		{
			get { return SecurityContextManager.IsRawContextDataEmpty() || SecurityContextManager.GetTokenUserFromContext() == null; }
		}

		public static bool IsEffectivePrivilege( Guid privilegeGuid )
		{
			return IsBypassingDemands || SecurityContextManager.GetEffectivePrivileges().Contains( privilegeGuid );
		}

		// SQL selecting the resources the context user may not see (those outside every scope
		// collection of its trustees), or null when no restriction applies. The text goes into
		// other SQL, so the trustee Guids are written as parsed Guid literals.
		public static string GetAccessDeniedSql()
		{
			if ( IsBypassingDemands )
				return null;
			return "select ResourceGuid from ScopeMembership where ResourceGuid not in (" + GetScopedGuidsSql( null ) + ")";
		}

		// Wraps query so that only rows whose guidColumn is in a scope of the trustees (the
		// context user's memberships when null) are returned; the query's parameters are kept.
		public static string GetSecurityEnhancedSqlQuery( string query, string guidColumn, string[] trusteeMemberships )
		{
			if ( trusteeMemberships == null && IsBypassingDemands )
				return query;
			return "select q.* from (" + query + ") q where q.[" + guidColumn.Replace( "]", "]]" ) + "] in (" + GetScopedGuidsSql( trusteeMemberships ) + ")";
		}

		private static string GetScopedGuidsSql( string[] trusteeMemberships )
		{
			string[] memberships = trusteeMemberships ?? SecurityTrusteeManager.GetCurrentUserMemberships();
			string list = string.Join( ",", Array.ConvertAll( memberships, m => new Guid( m ).ToString( "B" ) ) );
			return "select sm.ResourceGuid from ScopeMembership sm where sm.ScopeCollectionGuid in " +
				"(select ScopeCollectionGuid from dbo.fnGetTrusteeScopeCollections('" + list + "'))";
		}
	}
}
