using System;

using Brareza.AssetContractCommon.Exceptions;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common;
using Brareza.NS.ResourceManagement;
using Brareza.Resource;
using Brareza.Resource.StandardResources;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.General
{
	/// <summary>
	/// Useful methods for manipulating User resource objects.
	/// </summary>
	public sealed class UserHelper
	{
		/// <summary>
		/// Gets a user's department Guid.
		/// </summary>
		/// <param name="guidUser">The Guid of the user.</param>
		/// <returns>The Guid of the user's department.</returns>
		public static Guid GetDepartment(Guid guidUser)
		{
			Guid guidDepartment = Guid.Empty;

			GuidCollection assocs = null;
			assocs = GeneralHelpers.GetResourceAssociations(AssetConstants.constUserDepartmentsAssocTypeGuid, guidUser, true);

			if (assocs != null && assocs.Count > 0)
			{
				guidDepartment = assocs[0];
			}

			return guidDepartment;
		}

		/// <summary>
		/// Sets a user's department.
		/// </summary>
		/// <param name="oUser">A user resource object.</param>
		/// <param name="NewDepartment">The Guid of the new department.</param>
		public static void SetDepartment(UserResource oUser, Guid NewDepartment)
		{
			//Check that the object with the guid NewDepartment is in fact a department
			//
			GuidCollectionUnique validResourceTypes = new GuidCollectionUnique();
			validResourceTypes.Add(GeneralConstants.constDepartmentTypeGuid);
			Guid guidResourceTypeOfFoundResource = Brareza.NS.ResourceManagement.Resource.GetResourceType(NewDepartment);
			if(!ResourceModelHelpers.IsBaseOf(GeneralConstants.constDepartmentTypeGuid, guidResourceTypeOfFoundResource))
			{
				throw new InvalidResourceItem(validResourceTypes);
			}

			GuidCollection assocs = null;
			assocs = new GuidCollection();
			assocs.Add(NewDepartment);

			GeneralHelpers.SetResourceAssociations(AssetConstants.constUserDepartmentsAssocTypeGuid, oUser, assocs, true, true);
		}
		
		/// <summary>
		/// Gets a user's Company Guid.
		/// </summary>
		/// <param name="guidUser">The Guid of the user.</param>
		/// <returns>The Guid of the user's Company.</returns>
		public static Guid GetCompany(Guid guidUser)
		{
			Guid guidCompany = Guid.Empty;

			GuidCollection assocs = null;
			assocs = GeneralHelpers.GetResourceAssociations(AssetConstants.constUserCompaniesAssocTypeGuid, guidUser, true);

			if (assocs != null && assocs.Count > 0)
			{
				guidCompany = assocs[0];
			}

			return guidCompany;
		}

		/// <summary>
		/// Sets a user's company.
		/// </summary>
		/// <param name="oUser">A user resource object.</param>
		/// <param name="NewCompany">The Guid of the new company.</param>
		public static void SetCompany(UserResource oUser, Guid NewCompany)
		{
			//Check that the object with the guid NewCompany is in fact a Company
			//
			GuidCollectionUnique validResourceTypes = new GuidCollectionUnique();
			validResourceTypes.Add(GeneralConstants.constCompanyGuid);
			Guid guidResourceTypeOfFoundResource = Brareza.NS.ResourceManagement.Resource.GetResourceType(NewCompany);
			if(!ResourceModelHelpers.IsBaseOf(GeneralConstants.constCompanyGuid, guidResourceTypeOfFoundResource))
			{
				throw new InvalidResourceItem(validResourceTypes);
			}

			GuidCollection assocs = new GuidCollection();
			assocs.Add(NewCompany);

			GeneralHelpers.SetResourceAssociations(AssetConstants.constUserCompaniesAssocTypeGuid, oUser, assocs, true, true);
		}
	}
}
