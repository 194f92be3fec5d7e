using System;
using System.Collections.Concurrent;
using Brareza.NS.ItemManagement.DataAccessLayer;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// The classes of installed items, read once per item; an item keeps its class for life.
	/// </summary>
	public static class ItemClassCache
	{
		private static readonly ConcurrentDictionary<Guid, Guid> s_classes = new ConcurrentDictionary<Guid, Guid>();

		/// <summary>
		/// The class guid of the item; Guid.Empty where no item has that guid.
		/// </summary>
		public static Guid GetInstalledItemClass(Guid itemGuid)
		{
			Guid classGuid;
			if (s_classes.TryGetValue(itemGuid, out classGuid))
				return classGuid;
			ItemClassGuidRow row = ItemDataAccessLayer.Instance.spItemClassGuidGet(itemGuid);
			return row == null ? Guid.Empty : s_classes.GetOrAdd(itemGuid, row.ClassGuid);
		}
	}
}
