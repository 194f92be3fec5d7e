using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.Security
{
	// Security roles as the database holds them.
	public static class SecurityRoleManager
	{
		// The role of the identifier, or null when the database knows none.
		public static Role Get( Guid roleGuid )
		{
			List<Role> roles = SecurityDataAccessLayer.Instance.spGetRoles( new[] { roleGuid } );
			return roles.Count == 0 ? null : roles[0];
		}

		// The role whose trustee has the SID, or null when no role has it.
		public static Role LookupRoleBySid( string sid )
		{
			List<Guid> roleGuids = new List<Guid>();
			DatabaseAbilities.ExecuteContainer( "select [Guid] from SecurityRole", roleGuids, ( reader, guids ) => guids.Add( reader.GetGuid( 0 ) ) );
			if( roleGuids.Count == 0 )
				return null;
			foreach( Role role in SecurityDataAccessLayer.Instance.spGetRoles( roleGuids ) )
			{
				if( role.Trustee != null && string.Equals( role.Trustee.Identity, sid, StringComparison.OrdinalIgnoreCase ) )
					return role;
			}
			return null;
		}

		// Saves every role again through the upgrading procedure, so roles of an earlier schema take the current form.
		public static void UpgradeRoles()
		{
			List<Guid> roleGuids = DatabaseAbilities.ExecuteGuidList( "select [Guid] from SecurityRole", 16 );
			if( roleGuids.Count == 0 )
				return;
			foreach( Role role in SecurityDataAccessLayer.Instance.spGetRoles( roleGuids ) )
			{
				Guid trusteeGuid = Guid.Empty;
				if( role.Trustee != null && !Guid.TryParse( role.Trustee.Identity, out trusteeGuid ) )
					SecurityDataAccessLayer.Instance.spGetTrusteeGuid( role.Trustee.Identity, out trusteeGuid );
				SecurityDataAccessLayer.Instance.spSecurityRoleInsUpd4( role.Identifier, role.Name, role.Description, trusteeGuid );
			}
		}
	}
}
