/*
 * Defines a serializable fixed-asset resource type for desk phones, identified by a fixed COM
 * GUID. The constructor stamps the desk-phone type GUID on each new instance. The type supplies a
 * phone icon for tree nodes. It sends summary-page requests either to the base class or to the
 * asset/contract summary, depending on whether the instance has a GUID yet.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

using Brareza.NS;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.NS.TaskManagement;
using Brareza.NS.Logging;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.Resource.StandardResources;
using Brareza.AssetContractCommon;


namespace Brareza.AssetContractCommon.ResourceTypeDefinition.Asset
{
    [Serializable]
    [Guid( "2424A587-02F1-47dc-8965-536BCD17BF1B" )]
    public class DeskPhone : FixedAssetResource
    {
        #region Constructors

        /// <summary>
        /// Sets ResourceTypeGuid after the base constructor runs, so the desk-phone type GUID
        /// overrides whatever the base assigns.
        /// </summary>
        public DeskPhone() : base()
        {
            // set resource type
            ResourceTypeGuid = AssetConstants.constDeskPhoneTypeGuid;
        }
        #endregion

        protected override void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu)
        {
            // Adds no menu items of its own and passes both arguments unchanged to the base.
            base.OnGetCurrentContextMenu(args, contextMenu);
        }

        protected override string OnGetTreeNodeImage(TreeNodeImage treeNodeImage)
        {
            return "/Brareza/AssetContractCommon/Images/ResourceTypes/phone16.png";
        }
        protected override string OnGetSummaryPageUrl(Hashtable args)
        {

            // While the instance's Guid is still empty, the base page is used; once it has a Guid,
            // AssetContractSummary builds the URL for that resource.
            if (Guid.Equals(System.Guid.Empty))
                return base.OnGetSummaryPageUrl(args);
            return new AssetContractSummary().GetSummaryPageUrl(Guid, args);
        }

    }
}
