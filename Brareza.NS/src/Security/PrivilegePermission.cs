using System.Security;

namespace Brareza.NS.Security
{
	// A demand for one or more privileges: Demand throws a SecurityException unless the current
	// security context holds every one of them (code without a user context passes).
	public class PrivilegePermission
	{
		private readonly PrivilegeCollection _privileges;

		public PrivilegePermission( Privilege privilege )
		{
			_privileges = new PrivilegeCollection();
			_privileges.Add( privilege );
		}

		public PrivilegePermission( PrivilegeCollection privileges )
		{
			_privileges = new PrivilegeCollection( privileges );
		}

		public void Demand()
		{
			if( SecurityMonitor.IsBypassingDemands )
				return;
			PrivilegeCollection effective = GetEffectivePrivileges();
			foreach( Privilege privilege in _privileges )
			{
				if( effective == null || !effective.Contains( privilege.Identifier ) )
					throw new SecurityException( "The privilege '" + privilege.Name + "' is required." );
			}
		}

		public static PrivilegeCollection GetEffectivePrivileges()
		{
			return SecurityContextManager.GetEffectivePrivileges();
		}
	}
}
