/*
 * Bit flags that combine. For example, LookedUp | Loaded | Saved is 0x0007.
 */
using System;

namespace Brareza.NS.ResourceManagement.ResourceImport
{
	[Flags]
	internal enum EMessagingResourceState
	{
		None		= 0x0000,

		LookedUp	= 0x0001,
		Loaded		= 0x0002,
		Saved		= 0x0004,

		Unsaveable	= 0x0008,
		Existing	= 0x0010,

		AllowRenaming = 0x0020,
		Deleted		=	0x0040,
		Changed		= 0x0080
	}
}
