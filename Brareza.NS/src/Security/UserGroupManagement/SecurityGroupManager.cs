/*
 * Abstract contract for group management, implemented by the domain (LDAP) and local-machine
 * (WinNT) managers, so callers can use either one the same way. In both, a lookup returns null
 * when nothing matches, and DeleteGroup does nothing for an unknown name.
 */
namespace Brareza.NS.Security.UserGroupManagement
{
	//---------------------------------------
	public abstract class SecurityGroupManager
	{

		public abstract System.Collections.Generic.List< string >		GetGroupList();
		public abstract SecurityGroup									LookupGroup( string strGroupName  );
		public abstract SecurityGroup									LookupGroup( NameLookupBinder lookupInfo  );
		public abstract SecurityGroup									CreateGroup( string strGroupName  );
		public abstract SecurityGroup									CreateGroup( string strGroupName, string strGroupDescription  );
		public abstract void											DeleteGroup( string strGroupName  );
	}

}
