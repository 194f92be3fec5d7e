// Stand-in for Microsoft.Win32.Security.AceAccessAllowed: an access-allowed ACE for one SID.
using System.Security.AccessControl;
using System.Security.Principal;

namespace Microsoft.Win32.Security
{
	public class AceAccessAllowed
	{
		private CommonAce ace;

		public AceAccessAllowed ( SecurityIdentifier sid, AccessType accessType )
		{
			ace = new CommonAce( AceFlags.None, AceQualifier.AccessAllowed, (int) accessType, sid, false, null );
		}

		internal CommonAce Ace
		{
			get { return ace; }
		}
	}
}
