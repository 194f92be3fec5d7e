using System.DirectoryServices;

namespace Brareza.NS.Security.UserGroupManagement
{
	public class SecurityUser : DirectoryAccount
	{
		public SecurityUser( DirectoryEntry directoryEntry ) : base( directoryEntry )
		{
		}
	}
}
