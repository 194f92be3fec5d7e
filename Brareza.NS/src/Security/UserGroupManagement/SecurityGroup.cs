using System.DirectoryServices;

namespace Brareza.NS.Security.UserGroupManagement
{
	public class SecurityGroup : DirectoryAccount
	{
		public SecurityGroup( DirectoryEntry directoryEntry ) : base( directoryEntry )
		{
		}
	}
}
