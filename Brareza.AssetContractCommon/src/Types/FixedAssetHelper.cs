using System;
using System.Data;

using Brareza.Resource;
using Brareza.Resource.StandardResources;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;
using Brareza.Common;
using Brareza.Database;
using Brareza.TaskManagement;
using Brareza.TaskManagement.Common;
using Brareza.AssetContractCommon.Types.DataAccessLayer;
using Brareza.AssetContractCommon.Utilities;

namespace Brareza.AssetContractCommon.Types
{
	[Serializable]
	public sealed class FixedAssetHelper
	{
		#region Public Static Methods
		/// <summary>
		/// Failures are logged and then rethrown as BrireRenException, so the original exception type
		/// and stack trace are not kept.
		/// </summary>
		public static int CountCostItems(Guid resourceGuid)
		{
			int count = 0;
			try
			{
				FixedAssetHelperDAL.Instance.spAssetControl_Types_Asset_FixedAssetHelper_CountCostItems(resourceGuid, out count); 
			}
			catch(Exception ex)
			{
				Brareza.NS.Logging.EventLog.ReportError("An unexpected exception has occurred , Exception: " + ex.Message + ")", "AssetBase::CountCostItems");
				throw new BrireRenException("An unexpected exception has occurred in AssetBase::CountCostItems " + ex.Message);
			}
			return count;
		}

		public static double SummedCostItems(Guid resourceGuid)
		{
			double sum = 0;
			DataTable costItems = FixedAssetHelperDAL.Instance.spAssetControl_Types_Asset_FixedAssetHelper_SummedCostItems(resourceGuid); 
			if (costItems != null && costItems.Rows.Count > 0)
			{
				sum = Convert.ToDouble(costItems.Rows[0][0]);
			}
			return sum;
		}

		/// <summary>
		/// Returns Guid.Empty when the asset has no location; if several are associated, only the
		/// first is used.
		/// </summary>
		public static Guid GetLocation(Guid guidAsset)
		{
			Guid location = Guid.Empty;	// Location association is an optional field

			GuidCollection locations = null;
			// Note: This call expects the association type to be set as base; 
			// We need to set TypeIsBase as true
			locations = GeneralHelpers.GetResourceAssociations (AssetConstants.constBaseAssetToLocationAssocTypeGuid, guidAsset, true);
			if (locations != null && locations.Count > 0)
			{
				location = (Guid) locations[0];
			}
			return location;
		}

		/// <summary>
		/// Replaces the asset's location associations with this single location.
		/// </summary>
		public static void SetLocation(FixedAssetResource oAsset, Guid NewLocation)
		{
			GuidCollection locations = null;
			// This call expects the association type to be set as base; 
			// We need to set TypeIsBase as true
			locations = new GuidCollection();
			locations.Add(NewLocation);
			GeneralHelpers.SetResourceAssociations (AssetConstants.constBaseAssetToLocationAssocTypeGuid, oAsset, locations, true, true);
		}
		#endregion
	}
}
