using System;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.Security
{
	// Makes permission and privilege objects from their identifiers, named as registered.
	public static class SecurityActivator
	{
		// The registered permission; one not registered gets its identifier as name.
		public static ItemPermissionAccess CreateItemPermissionAccess( Guid permissionGuid )
		{
			return SecurityPermissionManager.GetPermission( permissionGuid )
				?? new ItemPermissionAccess( permissionGuid, permissionGuid.ToString( "B" ) );
		}

		// The registered privilege; one not registered gets its identifier as name.
		public static Privilege CreatePrivilege( Guid privilegeGuid )
		{
			foreach( Privilege privilege in SecurityDataAccessLayer.Instance.spGetSecurityPrivilegesList2() )
			{
				if( privilege.Identifier == privilegeGuid )
					return privilege;
			}
			return new Privilege( privilegeGuid, privilegeGuid.ToString( "B" ) );
		}
	}
}
