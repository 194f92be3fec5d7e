/*
 * Cell phone asset resource type. The constructor stamps the cell phone type Guid, and tree nodes
 * use a fixed cell phone image under the resource type image path. The summary page comes from
 * AssetContractSummary once the item has a Guid.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.UI.Controls;
using Brareza.Resource.StandardResources;

using Brareza.AssetContractCommon;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.Asset
{
  [Serializable]
  [Guid( "03B209A8-E2BD-437c-9540-A3533C56F5E1")]
  public class CellPhone : Brareza.Resource.StandardResources.FixedAssetResource
  {
    public CellPhone()
    {
		ResourceTypeGuid = AssetConstants.constCellPhoneTypeGuid;
    }
    protected override void OnGetCurrentContextMenu( System.Collections.Hashtable args, Brareza.NS.ItemManagement.ContextMenu contextMenu) 
    {			
      base.OnGetCurrentContextMenu(args, contextMenu);
    }

		protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
		{
			return AssetContractCommonConstants.ResourceTypeImageURL + "cell_phone16.png";
		}

		protected override string OnGetSummaryPageUrl( Hashtable args )
		{
			// An item with an empty Guid falls back to the base summary URL.
			if (this.Guid == Guid.Empty) 
			{
				return base.OnGetSummaryPageUrl( args );
			}
			else
			{
				return new AssetContractSummary().GetSummaryPageUrl( this.Guid, args );
			}
		}
	}
}
