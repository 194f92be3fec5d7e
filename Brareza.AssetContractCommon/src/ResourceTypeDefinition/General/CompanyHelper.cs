/*
 * Counts users linked to a company. It passes the data layer a join and a condition that select
 * associations of one fixed type whose child is the company and whose parent is a user resource.
 */
using System;
using Brareza.NS;
using Brareza.NS.Scoping;
using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.General
{
	public sealed class CompanyHelper
	{
		public static int CountAssignedUsers(Guid guidCompany)
		{
			int iAssignedUsers = 0;
            // The company Guid is formatted into the condition string. Joining vUserResource on
            // the parent Guid keeps only associations whose parent is a user, so the result is 0
            // when none exist.
            iAssignedUsers = DataAccessLayer<CommonDAL>.Instance.spCMDB_CountNWithCondition(
                @"ResourceAssociation RA join vResource IR on RA.ParentResourceGuid = IR.Guid
                    join ResourceType RT on IR.ResourceTypeGuid = RT.Guid join vUserResource Usr on RA.ParentResourceGuid = Usr.Guid"
                , String.Format("ResourceAssociationTypeGuid = '4E107C3E-2B2E-4f47-A5D8-06AECADA1893' and RA.ChildResourceGuid = '{0}'", guidCompany)
            );
			return iAssignedUsers;
		}
	}
}
