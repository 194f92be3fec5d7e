using System;

namespace Brareza.NS.Security
{
	[Serializable]
	public class AllowAccessControlEntry : AccessControlEntry
	{
		public AllowAccessControlEntry( Trustee trustee, ItemPermissionAccessCollection permissions )
			: this( trustee, permissions, AccessControlEntryFlag.None, Guid.Empty )
		{
		}

		public AllowAccessControlEntry( Trustee trustee, ItemPermissionAccessCollection permissions, AccessControlEntryFlag flags, Guid inheritsFrom )
			: base( AccessControlEntryType.Allow, trustee, permissions, flags, inheritsFrom )
		{
		}

		internal override AccessControlEntry Copy()
		{
			var permissions = new ItemPermissionAccessCollection();
			permissions.AddRange( Permissions );
			return new AllowAccessControlEntry( Trustee, permissions, Flags, InheritsFrom );
		}
	}
}
