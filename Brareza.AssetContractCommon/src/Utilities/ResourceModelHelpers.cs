using System;
using System.Collections.Specialized;
using System.Data;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.Resource;
using Brareza.ResourcePlatform.UI.Controls.Exceptions;

namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// Checks on the resource model: resource type inheritance and resource key uniqueness.
	/// </summary>
	public static class ResourceModelHelpers
	{
		/// <summary>
		/// True when resourceTypeGuid is baseTypeGuid or inherits from it.
		/// </summary>
		public static bool IsBaseOf(Guid baseTypeGuid, Guid resourceTypeGuid)
		{
			Guid typeGuid = resourceTypeGuid;
			while (typeGuid != Guid.Empty)
			{
				if (typeGuid == baseTypeGuid)
					return true;
				ResourceTypeItem typeItem = Item.GetItem(typeGuid, ItemLoadFlags.IgnoreSecurity) as ResourceTypeItem;
				if (typeItem == null || typeItem.BaseResourceTypeGuid == typeGuid)
					return false;
				typeGuid = typeItem.BaseResourceTypeGuid;
			}
			return false;
		}

		/// <summary>
		/// Throws DataClassDuplicateResourceKeyException when a resource key built on the data class already
		/// matches another resource than item.
		/// </summary>
		public static void ValidateRowKeys(DataRow row, ResourceItem item, DataClass dataClass)
		{
			string resourceTypeKeyName = string.Empty;
			try
			{
				ResourceTypeItem rti = Item.GetItem(item.ResourceTypeGuid) as ResourceTypeItem;
				ListDictionary ldKeys = rti.ResourceKeys;
				foreach (string key in ldKeys.Keys)
				{
					ResourceTypeKey rtKey = Item.GetItem((Guid)ldKeys[key]) as ResourceTypeKey;
					if (rtKey.DataClassGuid == Guid.Empty || rtKey.DataClassGuid != dataClass.Guid)
						continue;

					Guid resGuid = rtKey.FindResource(row, item.ResourceTypeGuid, true);
					if (resGuid != Guid.Empty && resGuid != item.Guid)
					{
						resourceTypeKeyName = key;
						throw new DataClassDuplicateResourceKeyException(dataClass.Name, resourceTypeKeyName, null);
					}
				}
			}
			catch (DataClassDuplicateResourceKeyException)
			{
				throw;
			}
			catch (BrireRenDuplicatedKeyValueException ex)
			{
				throw new DataClassDuplicateResourceKeyException(dataClass.Name, resourceTypeKeyName, ex);
			}
		}

		/// <summary>
		/// Deletes the item whatever the caller's rights on it; a missing item is passed over.
		/// </summary>
		public static void ForceDeleteItem(Guid itemGuid)
		{
			IItem item;
			if (Item.TryGetItem<IItem>(itemGuid, ItemLoadFlags.WriteableIgnoreAll, out item))
				item.Delete();
		}
	}
}
