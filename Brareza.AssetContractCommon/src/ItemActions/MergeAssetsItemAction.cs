/*
 * Offers a merge action only when exactly two selected items both load as resource items of the
 * same resource type. The URL for the action comes from the base action unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;

using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;

using Brareza.AssetContractCommon.Utilities;
using Brareza.Resource;
using Brareza.NS.StandardItems.ItemActions;
using Brareza.NS.UI;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General;
using Brareza.AssetContractCommon.Settings;
using Brareza.TaskManagement.DisplayTypes;
using Brareza.Common.Collections.Generic;
using Brareza.DotNetLib.Collections;

namespace Brareza.AssetContractCommon.ItemActions
{
    [Serializable]
    [Guid("91cb2ed3-1cb6-4bbe-9c25-c6baa62ca613")]
    public class MergeAssetsItemAction : GenericItemAction, IItemPresentation
    {
        /// <summary>
        /// Returns false in three cases: a count other than two, an id that does not load as a
        /// ResourceItem (the as cast then yields null), or two resources of different types. Two
        /// items of one resource type give true.
        /// </summary>
        public override bool DoesItemActionApply(GuidCollection itemGuids)
        {
            if (itemGuids.Count != 2)
                return false;

            ResourceItem resource1 = Item.GetItem(itemGuids[0]) as ResourceItem;
            ResourceItem resource2 = Item.GetItem(itemGuids[1]) as ResourceItem;

            if (resource1 == null || resource2 == null)
                return false;

            if (resource1.ResourceTypeGuid != resource2.ResourceTypeGuid)
                return false;

            return true;
        }

        //Leave it there for future customization if needed.
        public override string GetItemActionUrl(GuidCollection itemGuids)
        {
            return base.GetItemActionUrl(itemGuids);
        }
    }
}
