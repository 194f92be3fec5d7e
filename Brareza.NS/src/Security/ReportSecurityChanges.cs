/*
 * Flag enums for revoke targets, change reporting, export providers and record kinds.
 */
using System;

namespace Brareza.NS.Security
{
	#region enum EAclChanges

	[Flags, Serializable]
	public enum RevokeGuid
	{
		/// <summary>
		/// Zero, so a HasFlag test for Entity is true for every value.
		/// </summary>
		Entity	= 0,
		Trustee	= 1,
		Permission	= 2,
		NotInherited	= 4,
		Inherited	= 8

	}

	[Flags]
	internal enum EReportSecurityChangesEvent
	{
		None = 0,
		Brief = 1,
		Adds = 2,
		Removes = 4,
		/// <summary>
		/// 6 is Adds | Removes; Brief (1) is not part of All.
		/// </summary>
		All = 6
	}
	#endregion

	#region enum EReportSecurityEntities

	[Flags, Serializable]
	public enum ExportProvider
	{
		/// <summary>
		/// None is 1, not 0, so it is a real bit that combines with the others.
		/// </summary>
		None = 1,
		LDAP = 2,
		WinNT = 4,
		NonWindowsUser = 8
	}

    [Flags]
    [Serializable]
    public enum RecordData
    {
        Users = 1,
        Groups = 2
    }

	

	#endregion

}
