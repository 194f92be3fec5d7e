using System;
using System.Data;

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

		// Names the trustee list ("{guid},{guid}") in the SQL of GetSecurityEnhancedSqlQuery;
		// AddTrusteesParameter gives the command its value.
		public const string TrusteesParameter = "@securityMonitorTrustees";

		// SQL selecting the resources the context user may not see (those outside every scope
		// collection of its trustees), or null when no restriction applies. Its callers hand the
		// text to a stored procedure as SQL text, where no parameter reaches, so the trustee Guids
		// are written as parsed Guid literals.
		public static string GetAccessDeniedSql()
		{
			if ( IsBypassingDemands )
				return null;
			return "select ResourceGuid from ScopeMembership where ResourceGuid not in (" + GetScopedGuidsSql( "'" + GetTrusteeList( null ) + "'" ) + ")";
		}

		// Wraps query so that only rows whose guidColumn is in a scope of the trustees (the
		// context user's memberships when null) are returned; the query's parameters are kept and
		// the trustees come from TrusteesParameter (see AddTrusteesParameter).
		public static string GetSecurityEnhancedSqlQuery( string query, string guidColumn, string[] trusteeMemberships )
		{
			if ( trusteeMemberships == null && IsBypassingDemands )
				return query;
			return "select q.* from (" + query + ") q where q.[" + guidColumn.Replace( "]", "]]" ) + "] in (" + GetScopedGuidsSql( TrusteesParameter ) + ")";
		}

		// Adds the TrusteesParameter value to a command whose text GetSecurityEnhancedSqlQuery
		// wrapped with the same trustees; a query it left as it was gets none.
		public static void AddTrusteesParameter( IDbCommand command, string[] trusteeMemberships )
		{
			if ( trusteeMemberships == null && IsBypassingDemands )
				return;
			IDbDataParameter parameter = command.CreateParameter();
			parameter.ParameterName = TrusteesParameter;
			parameter.DbType = DbType.String;
			parameter.Value = GetTrusteeList( trusteeMemberships );
			command.Parameters.Add( parameter );
		}

		private static string GetTrusteeList( string[] trusteeMemberships )
		{
			string[] memberships = trusteeMemberships ?? SecurityTrusteeManager.GetCurrentUserMemberships();
			return string.Join( ",", Array.ConvertAll( memberships, m => new Guid( m ).ToString( "B" ) ) );
		}

		private static string GetScopedGuidsSql( string trusteeList )
		{
			return "select sm.ResourceGuid from ScopeMembership sm where sm.ScopeCollectionGuid in " +
				"(select ScopeCollectionGuid from dbo.fnGetTrusteeScopeCollections(" + trusteeList + "))";
		}
	}
}
