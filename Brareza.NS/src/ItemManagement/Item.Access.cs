using System;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Item access by guid: names for logs, deletion with load options and the console's delete/move menus.
	/// </summary>
	public partial class Item
	{
		/// <summary>
		/// The item's name; localized gives its name in the current UI culture where it has one.
		/// </summary>
		public static string GetName(Guid itemGuid, bool localized)
		{
			string name = localized ? Brareza.NS.Utilities.StringManager.GetString(itemGuid, NAMEREF) : null;
			return string.IsNullOrEmpty(name) ? GetName(itemGuid) : name;
		}

		/// <summary>
		/// "'name' {guid}" when withName and the name can be read, else the guid alone; never throws (it is used on error paths).
		/// </summary>
		public static string ToString(Guid itemGuid, bool withName)
		{
			string name = null;
			if (withName)
			{
				try
				{
					name = GetName(itemGuid);
				}
				catch (Exception)
				{
				}
			}
			return name == null ? itemGuid.ToString("B") : "'" + name + "' " + itemGuid.ToString("B");
		}

		/// <summary>
		/// Deletes the item loaded with the flags; IgnoreAttributes lets a NoDelete item go. A missing item throws when mustExist.
		/// </summary>
		public static void DeleteItem(Guid itemGuid, ItemLoadFlags flags, bool mustExist)
		{
			Item item;
			if (mustExist)
				item = (Item)GetItem(itemGuid, flags);
			else if (!TryGetItem(itemGuid, flags, out item))
				return;
			if ((flags & ItemLoadFlags.IgnoreAttributes) != 0)
				item.ItemAttributes &= ~ItemAttributes.NoDelete;
			item.Delete();
		}

		public virtual bool CanShowDeleteMenu()
		{
			return CanDelete();
		}

		public virtual bool CanShowMoveMenu()
		{
			return CanModify();
		}
	}
}
