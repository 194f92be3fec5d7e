using System;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General.DataAccessLayer;
using Brareza.AssetContractCommon.Utilities;
using Brareza.Common;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.Resource.StandardResources;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.General
{
	public sealed class DepartmentHelper
	{
		
		///<summary>
		///	Counts the users assigned to a department.
		///</summary>
		public static int CountAssignedUsers( Guid guidDepartment)
		{
			const string sMethodSig = "Department::CountAssignedUsers";

			try
			{
				return DataAccessLayer<GeneralDAL>.Instance.sppAssetCountAssignedUsers(guidDepartment)[0];
			}
			catch(Exception ex)
			{
				NS.Logging.EventLog.ReportError(
					"An unexpected exception has occurred" + ", " + "Exception: " + ex.Message + ")",
					sMethodSig);
				throw new NS.Exceptions.BrireRenException("An unexpected exception has occurred in " + sMethodSig + " " + ex.Message);
			}
		}

		/// <summary>
		/// Gets a department's parent department.
		/// </summary>
		/// <param name="guidDepartment">The Guid of the child department.</param>
		/// <returns>The Guid of the parent department.</returns>
		public static Guid GetParentDepartment(Guid guidDepartment)
		{
			Guid guidParentDepartment = Guid.Empty;

			GuidCollection assocs = null;
			assocs = GeneralHelpers.GetResourceAssociations(AssetConstants.constDepartmentToDepartmentAssocTypeGuid, guidDepartment, true);

			if (assocs != null && assocs.Count > 0)
			{
				guidParentDepartment = assocs[0];
			}

			return guidParentDepartment;
		}

		/// <summary>
		/// Sets a department's parent department.
		/// </summary>
		/// <param name="oDepartment">A department resource object.</param>
		/// <param name="NewParentDepartment">The Guid of the new parent department.</param>
		public static void SetParentDepartment(Department oDepartment, Guid NewParentDepartment)
		{
			GuidCollection assocs = null;
			assocs = new GuidCollection();
			assocs.Add(NewParentDepartment);
			GeneralHelpers.SetResourceAssociations(AssetConstants.constDepartmentToDepartmentAssocTypeGuid, oDepartment, assocs, true, true);
		}
	}
	
}
