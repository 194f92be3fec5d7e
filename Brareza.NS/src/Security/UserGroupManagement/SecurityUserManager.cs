/*
 * Abstract contract for user management, implemented by the domain and local-machine user
 * managers; a lookup gives null when nothing matches, and deleting an unknown user does nothing.
 */
namespace Brareza.NS.Security.UserGroupManagement
{
	//---------------------------------------
	public abstract class SecurityUserManager
	{
		public abstract System.Collections.Generic.List< string >		GetUserList();
		public abstract SecurityUser									LookupUser( string strUserName  );
		public abstract SecurityUser									LookupUser( NameLookupBinder userInfo  );
		public abstract SecurityUser									CreateUser( string strUserName, string strUserPassword  );
		public abstract void											DeleteUser( string strUserName  );
	}
}
