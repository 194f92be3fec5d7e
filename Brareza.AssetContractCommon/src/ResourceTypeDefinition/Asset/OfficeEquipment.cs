using System;
using System.Collections;
using System.Runtime.InteropServices;
using Brareza.NS.ResourceManagement;
using Brareza.Resource.StandardResources;
using Brareza.NS.Security;
using Brareza.AssetContractCommon;
using System.Web.Management;
using Brareza.NS.ItemManagement;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.Asset
{
    /// <summary>
    /// Office Equipment 
    /// </summary>
    [Serializable]
    [Guid("5182F010-FC9B-49a8-9100-650BA39132A6")]
    public class OfficeEquipment : FixedAssetResource
    {
        public OfficeEquipment()
        {
            // Every new instance is typed as office equipment before any load.
            ResourceTypeGuid = AssetConstants.constOfficeEquipTypeGuid;
        }

        #region Protected Overridden Members

        /// <summary>
        /// Get the current context menu for the current item
        /// </summary>
        /// <param name="args">context menu arguments</param>
        /// <param name="contextMenu">current context menu</param>
        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            base.OnGetCurrentContextMenu(args, contextMenu);
        }

        /// <summary>
        /// Gets the tree view icon for the current resource.
        /// </summary>
        /// <param name="treeNodeImage">The tree node image.</param>
        /// <returns>
        /// tree view icon image file URL
        /// </returns>
        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return AssetContractCommonConstants.ImageURL + "asset16.png";
        }

        protected override string OnGetSummaryPageUrl(Hashtable args)
        {
            // An unsaved item with an empty Guid uses the base summary page, since the asset
            // summary needs an existing asset.
            if (this.Guid == Guid.Empty)
            {
                return base.OnGetSummaryPageUrl(args);
            }
            else
            {
                AssetContractSummary assetContractSummary = new AssetContractSummary();
                return assetContractSummary.GetSummaryPageUrl(this.Guid, args);
            }
        }
        #endregion
    }

}
