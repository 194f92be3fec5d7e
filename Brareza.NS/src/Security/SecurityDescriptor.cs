using System;

namespace Brareza.NS.Security
{
	// The owner, inheritance and access control lists of a security entity.
	[Serializable]
	public class SecurityDescriptor
	{
		public SecurityDescriptor( Trustee owner, bool inheriting )
		{
			Owner = owner;
			Inheriting = inheriting;
			DiscretionaryAccessControlList = new DiscretionaryAccessControlList();
			SystemAccessControlList = new SystemAccessControlList();
		}

		public Trustee Owner { get; set; }

		// True when the entity inherits the permissions of its parent.
		public bool Inheriting { get; set; }

		public DiscretionaryAccessControlList DiscretionaryAccessControlList { get; set; }

		public SystemAccessControlList SystemAccessControlList { get; set; }

		public SecurityDescriptor Copy()
		{
			return new SecurityDescriptor( Owner, Inheriting )
			{
				DiscretionaryAccessControlList = DiscretionaryAccessControlList == null ? null : DiscretionaryAccessControlList.Copy(),
				SystemAccessControlList = SystemAccessControlList == null ? null : SystemAccessControlList.Copy()
			};
		}
	}
}
