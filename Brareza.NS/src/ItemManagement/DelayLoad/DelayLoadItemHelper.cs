using System;
using System.Collections.Generic;
using System.Globalization;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement.DataAccessLayer;

namespace Brareza.NS.ItemManagement.DelayLoad
{
	/// <summary>
	/// Lists of delay-load items: by guid, or every item of a class (with names in the current UI culture).
	/// </summary>
	public static class DelayLoadItemHelper
	{
		public static IList<DelayLoadIItem<T>> GetDelayLoadIItemsByGuid<T>(IEnumerable<Guid> itemGuids, bool forceFullLoad) where T : IItem
		{
			return GetDelayLoadIItemsByGuid<T>(itemGuids, forceFullLoad, ItemLoadFlags.Default);
		}

		public static IList<DelayLoadIItem<T>> GetDelayLoadIItemsByGuid<T>(IEnumerable<Guid> itemGuids, bool forceFullLoad, ItemLoadFlags flags, bool skipMissing = true) where T : IItem
		{
			return GetDelayLoadIItemsByGuid<T>(itemGuids, forceFullLoad, flags, skipMissing, false);
		}

		/// <summary>
		/// One delay-load item per guid, in order. With forceFullLoad each item is read now; then an item that is missing
		/// or not a T is left out when skipMissing, else it fails. Without it the items are read on first use.
		/// skipDuplicates leaves out repeated guids.
		/// </summary>
		public static IList<DelayLoadIItem<T>> GetDelayLoadIItemsByGuid<T>(IEnumerable<Guid> itemGuids, bool forceFullLoad, ItemLoadFlags flags, bool skipMissing, bool skipDuplicates) where T : IItem
		{
			var result = new List<DelayLoadIItem<T>>();
			var seen = new HashSet<Guid>();
			foreach (Guid guid in itemGuids)
			{
				if (skipDuplicates && !seen.Add(guid))
					continue;
				if (!forceFullLoad)
				{
					result.Add(new DelayLoadIItem<T>(guid, flags));
					continue;
				}
				IItem item = skipMissing ? Item.TryGetItem(guid) : Item.GetItem(guid, flags);
				if (item is T)
					result.Add(new DelayLoadIItem<T>((T)item));
				else if (!skipMissing)
					throw new InvalidCastException("The item " + guid.ToString("B") + " is not a " + typeof(T).Name + ".");
			}
			return result;
		}

		public static IList<DelayLoadIItem<T>> GetDelayLoadItemsByClass<T>() where T : IItem
		{
			return GetDelayLoadItemsByClass<T>(typeof(T).GUID);
		}

		public static IList<DelayLoadIItem<T>> GetDelayLoadItemsByClass<T>(Guid classGuid) where T : IItem
		{
			var result = new List<DelayLoadIItem<T>>();
			List<DelayLoadItemRecord> records = DataAccessLayer<ItemHelperDal>.Instance.spGetDelayLoadItemsByClassGuid(classGuid, CultureInfo.CurrentUICulture.Name);
			if (records != null)
				foreach (DelayLoadItemRecord record in records)
					result.Add(new DelayLoadIItem<T>(record));
			return result;
		}
	}
}
