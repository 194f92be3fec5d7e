using System;
using System.Collections.Generic;
using System.Data;
using Brareza.NS.Security.DataAccessLayer;

namespace Brareza.NS.Security
{
	// Privileges (rights) and the trustees that hold them.
	public static class SecurityPrivilegeManager
	{
		// The privilege of the identifier, or null when the database knows none.
		public static Privilege Get( Guid privilegeGuid )
		{
			foreach ( Privilege privilege in SecurityDataAccessLayer.Instance.spGetSecurityPrivilegesList2() )
			{
				if ( privilege.Identifier == privilegeGuid )
					return privilege;
			}
			return null;
		}

		// The trustees granted the privilege.
		public static TrusteeCollection GetMembers( Privilege privilege )
		{
			TrusteeCollection members = new TrusteeCollection();
			if ( privilege == null )
				return members;
			foreach ( DataRow row in PrivilegeRows() )
			{
				if ( (Guid)row[0] == privilege.Identifier && row["TrusteeGuid"] is Guid )
				{
					Trustee trustee = SecurityTrusteeManager.GetTrustee( (Guid)row["TrusteeGuid"] );
					if ( !members.Contains( trustee ) )
						members.Add( trustee );
				}
			}
			return members;
		}

		// The identifiers of the privileges granted to the trustee itself (not through its groups).
		public static Guid[] GetTrusteePrivileges( Trustee trustee )
		{
			List<Guid> privileges = new List<Guid>();
			Guid trusteeGuid;
			if ( trustee == null )
				return privileges.ToArray();
			if ( !Guid.TryParse( trustee.Identity, out trusteeGuid ) )
				SecurityDataAccessLayer.Instance.spGetTrusteeGuid( trustee.Identity, out trusteeGuid );
			foreach ( DataRow row in PrivilegeRows() )
			{
				if ( row["TrusteeGuid"] is Guid && (Guid)row["TrusteeGuid"] == trusteeGuid && !privileges.Contains( (Guid)row[0] ) )
					privileges.Add( (Guid)row[0] );
			}
			return privileges.ToArray();
		}

		// The privilege rows with their trustees; none when the procedure gives no trustee column.
		private static IEnumerable<DataRow> PrivilegeRows()
		{
			DataTable table = SecurityDataAccessLayer.Instance.spGetSecurityPrivileges();
			if ( !table.Columns.Contains( "TrusteeGuid" ) )
				return new DataRow[0];
			return table.Select();
		}
	}
}
