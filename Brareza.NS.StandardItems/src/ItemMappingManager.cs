using System;
using System.Xml;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Product;

namespace Brareza.NS.StandardItems
{
	// The folders new items of a class go to, as products map them (each child of a descriptor's itemMapping element is one row: classGuid, defaultFolderGuid).
	public static class ItemMappingManager
	{
		private const string Table = "ItemMapping";

		public static void ImportItemMapping(Guid productGuid, XmlNode itemMapping)
		{
			UIHelper.Configure(Table, productGuid, itemMapping.ChildNodes);
		}

		public static void DeleteItemMapping(Guid productGuid)
		{
			UIHelper.Unconfigure(Table, productGuid);
		}

		// The folder the item's class is mapped to, or Guid.Empty when no product maps it.
		public static Guid GetDefaultFolderGuidForItem(IItem item)
		{
			object folder = DatabaseAbilities.ExecuteScalar("select top 1 [DefaultFolderGuid] from [dbo].[ItemMapping] where [ClassGuid] = @classGuid", "@classGuid", item.GetType().GUID);
			return folder is Guid ? (Guid)folder : Guid.Empty;
		}
	}
}
