/*
 * Offers deletion as an item action. The DoesItemActionApply overloads decide whether the action
 * applies to a set of items. They load each item, check its undeletable flag and demand the
 * caller's permissions on it. The OnItemActionCallback overloads then delete the items. Both
 * single-guid overloads wrap the guid in a GuidCollection and defer to the collection overload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.Security;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ItemManagement.DelayLoad;

namespace Brareza.NS.StandardItems.ItemActions
{
	using Brareza.Common.Collections.Generic;
	[Guid("539CABD3-CE27-4227-88D6-E89EE125310D")]
	[Serializable]
	public class DeleteItemAction : GenericItemAction, IItemActionCallback
	{
		public override bool DoesItemActionApply(Guid itemGuid)
		{
			GuidCollection guids = new GuidCollection();
			guids.Add(itemGuid);
            return DoesItemActionApply(guids);
        }

        public override bool DoesItemActionApply(GuidCollection itemGuids)
        {
            // Every item must pass every check; the first failure returns false, and an empty
            // collection returns true.
            foreach (Guid itemGuid in itemGuids)
            {
                IList<DelayLoadIItem<IItem>> iItemList;

                Guid[] itemGuidsArray = new Guid[1];
                itemGuidsArray[0] = itemGuid;
                // Each guid is loaded on its own, so a guid that does not resolve to exactly one
                // item makes the whole action inapplicable.
                iItemList = DelayLoadItemHelper.GetDelayLoadIItemsByGuid<IItem>(itemGuidsArray, true, ItemLoadFlags.Default, true, false);
                if (iItemList == null || iItemList.Count != 1)
                {
                    return false;
                }

                DelayLoadIItem<IItem> iItem = iItemList[0];
                if ((iItem.ItemAttributes & ItemAttributes.Undeletable) == ItemAttributes.Undeletable)
                {
                    //if it's undeletable return false
                    return false;
                }

                itemGuidsArray = new Guid[1];                
                itemGuidsArray[0] = iItem.SecurityGuid;
                // Permissions are demanded on the item's security guid rather than the item guid,
                // and both Read and Delete are required.
                ISet<Guid> guidList = new Set<Guid>(itemGuidsArray);
                itemGuidsArray = new Guid[2];
                itemGuidsArray[0] = SecurityPermissionConstant.Read;
                itemGuidsArray[1] = SecurityPermissionConstant.Delete;
                
                ISet<Guid> permissionList = new Set<Guid>(itemGuidsArray);
                ICollection<Guid> securityChecks =
                    SecurityCache.Demand(guidList, permissionList);
                // Only one security guid was passed, so the check succeeds only when Demand
                // returns exactly one entry.
                if (securityChecks.Count != 1)
                {
                    return false;
                }                
            }
            return true;
        }

        public Guid OnItemActionCallback(GuidCollection itemGuids, string data)
        {
            foreach (Guid itemGuid in itemGuids)
            {
                // Items are deleted in order, so if a later guid is not an Item, the exception
                // leaves the earlier items already deleted.
                Item customerItem = Item.GetItem(itemGuid) as Item;
                if (customerItem == null)
				    throw new Exception(string.Format("The specified guid {0} is not a valid item.", itemGuid));
			    // Items that refuse deletion are skipped without an error.
			    if (customerItem.CanDelete())
				    customerItem.Delete();
            }
            return Item.RefreshCurrentTreeNode;	//tell the NetOp console to refresh the current node.
        }

		public Guid OnItemActionCallback(Guid itemGuid, string data)
		{
			GuidCollection guids = new GuidCollection();
			guids.Add(itemGuid);
            return OnItemActionCallback(guids, data);
        }
    }
}
