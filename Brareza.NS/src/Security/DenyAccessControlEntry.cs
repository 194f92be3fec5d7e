using System;

namespace Brareza.NS.Security
{
	[Serializable]
	public class DenyAccessControlEntry : AccessControlEntry
	{
		public DenyAccessControlEntry( Trustee trustee, ItemPermissionAccessCollection permissions )
			: this( trustee, permissions, AccessControlEntryFlag.None, Guid.Empty )
		{
		}

		public DenyAccessControlEntry( Trustee trustee, ItemPermissionAccessCollection permissions, AccessControlEntryFlag flags, Guid inheritsFrom )
			: base( AccessControlEntryType.Deny, trustee, permissions, flags, inheritsFrom )
		{
		}

		internal override AccessControlEntry Copy()
		{
			var permissions = new ItemPermissionAccessCollection();
			permissions.AddRange( Permissions );
			return new DenyAccessControlEntry( Trustee, permissions, Flags, InheritsFrom );
		}
	}
}
