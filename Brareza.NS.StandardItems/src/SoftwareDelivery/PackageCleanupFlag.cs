/*
 * Bit flags that choose what package cleanup deletes.
 */
using System;
using System.Security.Permissions;

namespace Brareza.NS.StandardItems.SoftwareDelivery
{
	[Serializable]
	[Flags]
	public enum PackageCleanupFlag
	{
		Unknown       = 0,
		DeleteCodebase = 1,
		DeleteSnapshot = 2,
		DeleteLocation = 4,
		/// <summary>
		/// DeleteAll is 1 | 2 | 4, which equals 7.
		/// </summary>
		DeleteAll = DeleteCodebase | DeleteLocation | DeleteSnapshot,
	}
}
