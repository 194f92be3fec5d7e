using System;

namespace Brareza.NS.Security
{
	[Serializable]
	public class AuditAccessControlEntry : AccessControlEntry
	{
		public AuditAccessControlEntry( Trustee trustee, ItemPermissionAccessCollection permissions )
			: this( trustee, permissions, AccessControlEntryFlag.None, Guid.Empty )
		{
		}

		public AuditAccessControlEntry( Trustee trustee, ItemPermissionAccessCollection permissions, AccessControlEntryFlag flags, Guid inheritsFrom )
			: base( AccessControlEntryType.Audit, trustee, permissions, flags, inheritsFrom )
		{
		}

		internal override AccessControlEntry Copy()
		{
			var permissions = new ItemPermissionAccessCollection();
			permissions.AddRange( Permissions );
			return new AuditAccessControlEntry( Trustee, permissions, Flags, InheritsFrom );
		}
	}
}
