using System;

namespace Brareza.NS.Security
{
	// One entry of an access control list: a trustee and the permissions the entry is about.
	// InheritsFrom is the entity the entry was inherited from, or Guid.Empty for an explicit one.
	[Serializable]
	public abstract class AccessControlEntry
	{
		protected AccessControlEntry( AccessControlEntryType type, Trustee trustee, ItemPermissionAccessCollection permissions, AccessControlEntryFlag flags, Guid inheritsFrom )
		{
			Type = type;
			Trustee = trustee;
			Permissions = permissions ?? new ItemPermissionAccessCollection();
			Flags = flags;
			InheritsFrom = inheritsFrom;
		}

		public AccessControlEntryType Type { get; private set; }

		public Trustee Trustee { get; private set; }

		public ItemPermissionAccessCollection Permissions { get; private set; }

		public AccessControlEntryFlag Flags { get; private set; }

		public Guid InheritsFrom { get; private set; }

		internal abstract AccessControlEntry Copy();
	}
}
