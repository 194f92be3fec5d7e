/*
 * Provides the item action that creates a resource from an asset tree item. It applies only when
 * the base rules allow it and the current user can both read the item's resource type and create
 * instances of it. Its URL carries the resource type GUID and a defaults item GUID as query
 * parameters.
 */
using System;
using System.Runtime.InteropServices;
using Brareza.AssetContractCommon.TreeProvider;
using Brareza.AssetContractCommon.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.ItemActions;
using Brareza.Common;
using System.Web;
using Brareza.NS.Exceptions;
using System.Resources;
using Brareza.NS;

namespace Brareza.AssetContractCommon.ItemActions
{
	[Guid("1e93e8bb-ab3b-4655-94ac-479396e09e78")]
	internal class ItemActionCreateResource : GenericItemAction
	{
		

		/// <summary>
		/// Whether the action applies depends on the current user's rights.
		/// </summary>
		public override bool IsCacheable 
		{
			get 
			{
				return false;
			}
		}


		/// <summary>
		/// Throws if the GUID does not load as an AssetTreeItem.
		/// </summary>
		static public Guid RetrieveResourceTypeItemGuid(Guid assetTreeItemGuid)
		{
			AssetTreeItem assetTreeItem = Item.GetItem(assetTreeItemGuid) as AssetTreeItem;
			
			if (assetTreeItem == null)
			{
				throw new BrireRenException("Unable to load the asset tree item.");
			}

			return assetTreeItem.ResourceTypeGuid;
		}


		public override bool DoesItemActionApply(GuidCollection itemGuids)
		{
			// See if the base class thinks this item action applies.
			bool baseApplies = base.DoesItemActionApply(itemGuids);

			bool currentUserHasAccess = false;

			// Only the first GUID is checked. It is resolved before the base result is used, so it
			// throws for a non-asset-tree item even when the base check is false.
			Guid resourceTypeItemGuid = RetrieveResourceTypeItemGuid(itemGuids[0]);

			currentUserHasAccess = SecurityAssistant.CurrentUserHasReadAccess(resourceTypeItemGuid) && 
									SecurityHelper.CanUserCreateResourceInstance(resourceTypeItemGuid);

			if (baseApplies)
			{
				return currentUserHasAccess;
			}

			else
				return false;
		}


		public override string GetItemActionUrl(GuidCollection itemGuids )
		{
			// Set before the base call builds the URL.
			AppendItemGuidsToUrl = false;

			string modifiedURL = base.GetItemActionUrl(itemGuids);

			string mandatoryParam1 = "ResourceTypeGuid";
			string mandatoryParam2 = "defaultsItem";

			string appendValue = "";
			if (itemGuids.Count > 0) 
			{
				// For example, this gives "ResourceTypeGuid=<type GUID>&defaultsItem=<defaults
				// GUID>".
				appendValue += String.Format( "{0}={1}&{2}={3}", mandatoryParam1, RetrieveResourceTypeItemGuid(itemGuids[0]), mandatoryParam2, AssetContractCommonConstants.ResourceTypesDefaultsItemTaskGuid );

				if (modifiedURL.IndexOf("?") > 1)
					modifiedURL += appendValue;
				else
					modifiedURL = modifiedURL + "?" + appendValue;

			}

			// With no item GUIDs, the base URL is returned unchanged.
			return modifiedURL;
		}
	}
}
