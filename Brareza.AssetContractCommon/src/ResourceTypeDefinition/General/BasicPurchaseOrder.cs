/*
 * Defines the purchase order resource type. The constructor stamps the purchase order type GUID,
 * the tree shows a purchase order icon, and summary pages go through the asset contract summary.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using Brareza.NS.ItemManagement;
using Brareza.Resource;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.General
{
	[Serializable]
	[Guid("4453373A-28FF-4a55-976B-17EA990D1892")]
	public class BasicPurchaseOrder: ResourceItem
	{
		#region Constructor
		public BasicPurchaseOrder()
		{
			base.ResourceTypeGuid = ReceivingConstants.constPurchaseOrderTypeGuid;
		}
		#endregion

		#region Page/Presentation Features
		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			// Allows us to override the default tree node image in resource browser
			return AssetContractCommonConstants.ImageURL + "icn20PurchaseOrder.gif";
		}


		protected override string OnGetSummaryPageUrl( Hashtable args )
		{
            // An item with no GUID yet has nothing to summarize, so it keeps the base summary URL.
            if (Guid == Guid.Empty)
            {
                return base.OnGetSummaryPageUrl(args);
            }

			return new AssetContractSummary().GetSummaryPageUrl( Guid, args );
		}
		#endregion
	}
}
