// Stand-in for Microsoft.Win32.Security.Dacl: a discretionary access control list.
using System.Security.AccessControl;

namespace Microsoft.Win32.Security
{
	public class Dacl
	{
		private RawAcl acl = new RawAcl( RawAcl.AclRevision, 1 );

		public void AddAce ( AceAccessAllowed ace )
		{
			acl.InsertAce( acl.Count, ace.Ace );
		}

		internal RawAcl Acl
		{
			get { return acl; }
		}
	}
}
