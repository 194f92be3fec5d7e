using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Resources;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems;
using Brareza.NS.StandardItems.NSMessaging;
using Brareza.NS.Security;
using DelayLoad = Brareza.NS.ItemManagement.DelayLoad;

namespace Brareza.NS.StandardItems.ItemActions
{
	using Brareza.Common.Collections.Generic;
	/// <summary>
	/// Description: Item action that moves item to specified folder
	/// </summary>
	[Serializable, Guid("EE4296DA-4B20-4b3b-9E5B-86B8BF3D2769")]
	public class MoveItemAction : GenericItemAction, IItemAction, IItemPresentation, IItem
	{
		/// <summary>
		/// Determines if this action applies to the specified item.
		/// </summary>
		/// <param name="itemGuid">GUID of the item being queried about.</param>
		/// <returns>True if this action applies to this item.</returns>
		public override bool DoesItemActionApply(Guid itemGuid)
		{
			GuidCollection itemGuids = new GuidCollection();
			itemGuids.Add(itemGuid);
			return DoesItemActionApply(itemGuids);
		}

		/// <summary>
		/// Determines if this action applies to the specified items.
		/// </summary>
		/// <param name="itemGuids">List of items to query.</param>
		/// <returns>True if this action applies to all items or false if any item fails.</returns>
		public override bool DoesItemActionApply(GuidCollection itemGuids)
		{
			// this item action applies to any item that is NOT system owned.
			IList<DelayLoad.DelayLoadIItem<IItem>> itemList = DelayLoad.DelayLoadItemHelper.GetDelayLoadIItemsByGuid<IItem>(itemGuids, true, ItemLoadFlags.Default, true, false);

			// if we didn't retrieve all items, fail
			if (itemList.Count != itemGuids.Count)
			{
				return false;
			}

			// check to see if they are system owned
			foreach (DelayLoad.DelayLoadIItem<IItem> itemItem in itemList)
			{
				if ((itemItem.ItemAttributes & ItemAttributes.SystemOwned) == ItemAttributes.SystemOwned)
				{
					return false;
				}
			}

			// collect the security guids of all items
			ISet<Guid> securityGuids = new Set<Guid>();
			foreach (DelayLoad.DelayLoadIItem<IItem> itemItem in itemList)
			{
				securityGuids.Add(itemItem.SecurityGuid);
			}

			// check to see that we have both read and write to everything
			ISet<Guid> permissionsNeeded = new Set<Guid>(new Guid[]{SecurityPermissionConstant.Read, SecurityPermissionConstant.Write});

			// ok, we should have all the wanted security guids, so do one big lookup
			ISet<Guid> permissionsGranted = SecurityCache.Demand(securityGuids, permissionsNeeded);

			// The granted count is compared with the number of distinct
			// security Guids.
			if (permissionsGranted.Count != securityGuids.Count) // lacking permission
			{
				return false;
			}

			// if we got all the guids, then everything checked out.
			return true;
		}
	}
}
