/*
 * Bit flags controlling how permissions are applied down a hierarchy.
 */
using System;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Summary description for Flags.
	/// </summary>
	[Flags, Serializable]
	public enum SecurityHierarchyFlag
	{
		None				= 0,
		CopyPermissions		= 0x01,
		RemovePermissions	= 0x02,
		OverwritePermissions = 0x04,
		InheritPermissions = 0x08,
		/// <summary>
		/// Same bit 0x08 as InheritPermissions, so the two cannot be told apart.
		/// </summary>
		ApplyToNonContainers = InheritPermissions
	}
}
