using System;
using System.Collections.Generic;
using Brareza.Common.Collections.Generic;
using Brareza.Database.DataAccessLayer.Attributes;

namespace Brareza.NS.Security.DataAccessLayer
{
	// One trustee found by name: its Guid.
	public class SecurityTrusteeRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
	}

	// One spGetRoles row, columns 0 to 3 as RoleListProcessor reads them.
	public class SecurityRoleRow
	{
		[ColumnNumber(0)]
		public Guid Guid;
		[ColumnNumber(1)]
		public string Name;
		[ColumnNumber(2)]
		public string Description;
		[ColumnNumber(3)]
		public string Trustee;
	}

	// An item and the security entity that secures it, as spGetSecurityGuidsForItemGuids returns
	// them (the same columns SimpleGuidDictionaryProcessor reads).
	public class ItemSecurityGuidRow
	{
		[ColumnNumber(0)]
		public Guid ItemGuid;
		[ColumnNumber(1)]
		public Guid SecurityGuid;
	}

	// A trustee of an item: its Guid and identity (SID).
	public class ItemTrusteeRow
	{
		[ColumnNumber(0)]
		public Guid TrusteeGuid;
		[ColumnNumber(1)]
		public string Trustee;
	}

	// One permission of one trustee, as sent to spSetSecurityACEData and read from
	// spGetAssignedPermissionsOnItem.
	public class SecurityTrusteePermissionRow
	{
		[ColumnNumber(0)]
		public Guid TrusteeGuid;
		[ColumnNumber(1)]
		public Guid PermissionGuid;
	}

	public class AssignedItemPermissionRow : SecurityTrusteePermissionRow
	{
	}

	// Security entity rows by entity Guid.
	public class SecurityEntityRowMap<T> : Dictionary<Guid, SecurityEntityRow> where T : SecurityEntityRow
	{
		public void Add(T row)
		{
			this[row.Guid] = row;
		}
	}

	// Trustee identity (SID) by trustee Guid.
	public class ItemTrusteeGuidMap<T> : Dictionary<Guid, string> where T : ItemTrusteeRow
	{
		public void Add(T row)
		{
			this[row.TrusteeGuid] = row.Trustee;
		}
	}

	// The distinct trustee Guids of the items.
	public class ItemTrusteeReverseMap<T> : Set<Guid> where T : ItemTrusteeRow
	{
		public void Add(T row)
		{
			Add(row.TrusteeGuid);
		}
	}

	// Turns spGetSecurityPrivileges rows into privileges.
	internal static class SecurityPrivilegeCollectionProcessor
	{
		public static List<Privilege> Add(List<Privilege> privileges, SecurityPrivilegeRow row)
		{
			if (privileges == null)
				privileges = new List<Privilege>();
			privileges.Add(new Privilege(row.Guid, row.Name));
			return privileges;
		}
	}
}
