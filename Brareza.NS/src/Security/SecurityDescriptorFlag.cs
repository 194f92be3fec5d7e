using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Summary description for SecurityDescriptorFlag.
	/// </summary>
	[Flags, Serializable]
	public enum SecurityDescriptorFlag
	{
		/// <summary>
		/// Zero updates nothing; the other values are bits that can be combined.
		/// </summary>
		None	= 0,
		UpdateOwner = 1,
		UpdateDiscretionaryAccessControlList = 2,
		UpdateSystemAccessControlList = 4,
		// Also writes whether the entity inherits from its parent.
		UpdateInheritance = 8,
		DiscretionaryAccessControlList = UpdateDiscretionaryAccessControlList,
		DiscretionaryAccessControlListCompleteRewrite = UpdateDiscretionaryAccessControlList,
		DiscretionaryAccessControlListInheritanceFlags = UpdateDiscretionaryAccessControlList | UpdateInheritance
	}
}
