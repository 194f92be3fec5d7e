using System;
using System.DirectoryServices;
using System.Security.Principal;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using Brareza.Database;
using Brareza.Diagnostics;

namespace Brareza.NS.Security
{
	/// <summary>
	/// Groupflags enum.
	/// </summary>
	/// <remarks>Bit values used by functions Init(), EnumerateUserGroups()
	/// </remarks>
	[Serializable, Flags, Obsolete]
		internal enum GroupFlags
	{
		None	= 0,
		Local	= 1,
		Global	= 2,
		/// <summary>
		/// All is Local and Global together, so it equals 3; a mask test against Local or Global
		/// also matches All.
		/// </summary>
		All = Local | Global
	}

	#region LDAP GROUP FLAGS
	/// <summary>
	/// LDAP group flags used in Init();
	/// </summary>
	[Serializable, Flags]
		internal enum LDAPGroups
	{
		ADS_GROUP_TYPE_GLOBAL_GROUP		   =	0X00000002,
		ADS_GROUP_TYPE_DOMAIN_LOCAL_GROUP   =	0X00000004,
		ADS_GROUP_TYPE_UNIVERSAL_GROUP	   =	0X00000008,
		/// <summary>
		/// This bit is set together with one of the scope bits, so read the scope by masking rather
		/// than comparing the whole value.
		/// </summary>
		ADS_GROUP_TYPE_SECURITY_ENABLED	   =	0X08000000
	}
	#endregion
}
