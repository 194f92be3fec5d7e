using System;
using System.Collections.Generic;
using System.Linq;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.Security
{
	// Trustees (users, groups, roles) and their memberships.
	public static class SecurityTrusteeManager
	{
		// The trustee Guids ("B" format) of the context user and of the groups and roles it is a
		// member of.
		public static string[] GetCurrentUserMemberships()
		{
			return GetCurrentUserMemberships( true );
		}

		public static string[] GetCurrentUserMemberships( bool isAuthenticatedUser )
		{
			Guid user = SecurityContextManager.GetGuidUserFromContext();
			if ( user == Guid.Empty )
				return new string[0];
			return TrusteeMembershipCache.GetMemberships( user, isAuthenticatedUser, () =>
			{
				List<Guid> memberships = SecurityDataAccessLayer.Instance.spGetTrusteeMembership( user, isAuthenticatedUser );
				if ( !memberships.Contains( user ) )
					memberships.Insert( 0, user );
				return memberships.Select( g => g.ToString( "B" ) ).ToArray();
			} );
		}

		// The memberships of the trustee of identity (a SID or trustee name).
		public static string[] GetUserMemberships( string identity )
		{
			Guid trustee;
			SecurityDataAccessLayer.Instance.spGetTrusteeGuid( identity, out trustee );
			if ( trustee == Guid.Empty )
				return new string[0];
			List<Guid> memberships = SecurityDataAccessLayer.Instance.spGetTrusteeMembership( trustee );
			if ( !memberships.Contains( trustee ) )
				memberships.Insert( 0, trustee );
			return memberships.Select( g => g.ToString( "B" ) ).ToArray();
		}

		// The context user's memberships as a comma list.
		public static string GetMembershipList( bool isAuthenticatedUser )
		{
			return string.Join( ",", GetCurrentUserMemberships( isAuthenticatedUser ) );
		}

		// True when the context user holds the administrator right.
		public static bool IsAlvovioAdministrator
		{
			get
			{
				PrivilegeCollection privileges = GetEffectivePrivileges();
				return privileges != null && privileges.Contains( SecurityPrivilegeConstant.AdministratorRight );
			}
		}

		public static PrivilegeCollection GetEffectivePrivileges()
		{
			return SecurityContextManager.GetEffectivePrivileges();
		}

		// The trustee of a name or SID, or null when the database knows none.
		public static Trustee GetTrustee( string name )
		{
			if ( string.IsNullOrEmpty( name ) )
				return null;
			Guid trustee;
			SecurityDataAccessLayer.Instance.spGetTrusteeGuid( name, out trustee );
			return trustee == Guid.Empty ? null : new Trustee( trustee.ToString( "B" ), TrusteeType.Unknown );
		}

		public static Trustee GetTrustee( Guid trusteeGuid )
		{
			return trusteeGuid == Guid.Empty ? null : new Trustee( trusteeGuid.ToString( "B" ), TrusteeType.Unknown );
		}

		public static Trustee GetTrustee( TrusteeType type, string name )
		{
			return GetTrustee( name );
		}

		// The trustee of name in scope (a domain); an empty
		// scope takes the name as given.
		public static Trustee GetTrustee( string scope, TrusteeType type, string name )
		{
			return GetTrustee( type, QualifiedName( scope, name ) );
		}

		// The name (SID or account) the database holds for the trustee, or an empty string.
		public static string GetName( Guid trusteeGuid )
		{
			if ( trusteeGuid == Guid.Empty )
				return string.Empty;
			string name;
			SecurityDataAccessLayer.Instance.spGetTrusteeSid( trusteeGuid, out name );
			return name ?? string.Empty;
		}

		public static string GetName( Trustee trustee )
		{
			if ( trustee == null )
				return string.Empty;
			Guid trusteeGuid;
			return Guid.TryParse( trustee.Identity, out trusteeGuid ) ? GetName( trusteeGuid ) : trustee.Identity;
		}

		// The domain of the context user ("DOMAIN\user"), or the process user's domain.
		public static string GetDomain()
		{
			string name = SecurityContextManager.GetAuthenticationNameFromContext();
			int slash = string.IsNullOrEmpty( name ) ? -1 : name.IndexOf( '\\' );
			return slash > 0 ? name.Substring( 0, slash ) : Environment.UserDomainName;
		}

		private static string QualifiedName( string scope, string name )
		{
			if ( string.IsNullOrEmpty( scope ) || string.IsNullOrEmpty( name ) || name.IndexOf( '\\' ) >= 0 )
				return name;
			return scope + "\\" + name;
		}
	}
}
