using System;
using System.Collections;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// How an item shows itself in the console (url, tree image, context menu) and loading of several items at once.
	/// </summary>
	public partial class Item
	{
		public virtual string GetUrl(Hashtable args)
		{
			string url = OnGetBaseUrl(args);
			if (string.IsNullOrEmpty(url))
				return url;
			return url + (url.IndexOf('?') < 0 ? "?" : "&") + "ItemGuid=" + Guid.ToString("B");
		}

		protected virtual string OnGetBaseUrl(Hashtable args) { return string.Empty; }

		public virtual string GetTreeNodeImage(TreeNodeImage image) { return OnGetTreeNodeImage(image); }

		protected virtual string OnGetTreeNodeImage(TreeNodeImage image) { return string.Empty; }

		public virtual ContextMenu GetCurrentContextMenu(Hashtable args)
		{
			var menu = new ContextMenu(Guid, Name, true);
			OnGetCurrentContextMenu(args, menu);
			return menu;
		}

		protected virtual void OnGetCurrentContextMenu(Hashtable args, ContextMenu contextMenu) { }

		/// <summary>
		/// Handles a menu entry of target ItemCallback; returns the guid of an item the console should show, or empty.
		/// </summary>
		public virtual Guid OnMenuCallback(string arg) { return Guid.Empty; }

		public virtual bool SupportsDownLevelBrowser() { return false; }

		/// <summary>
		/// The url with each argument appended as an escaped query parameter.
		/// </summary>
		protected static string AppendArgsToUrl(string url, Hashtable args)
		{
			if (args == null || args.Count == 0)
				return url;
			var sb = new System.Text.StringBuilder(url);
			char separator = url.IndexOf('?') < 0 ? '?' : '&';
			foreach (DictionaryEntry arg in args)
			{
				sb.Append(separator).Append(Uri.EscapeDataString(Convert.ToString(arg.Key))).Append('=').Append(Uri.EscapeDataString(Convert.ToString(arg.Value) ?? string.Empty));
				separator = '&';
			}
			return sb.ToString();
		}

		protected virtual bool ContextMenuSupportedInDownLevel(Hashtable args) { return SupportsDownLevelBrowser(); }

		/// <summary>
		/// Adds to the menu the item actions that apply to this item.
		/// </summary>
		public virtual void GetContextMenuForItemActions(ContextMenu menu)
		{
			BuildContextMenuForItemActions(new Brareza.Common.GuidCollection(Guid), menu);
		}

		/// <summary>
		/// Adds to the menu an entry for each installed item action (items implementing IItemAction) that applies to all the items.
		/// </summary>
		public static void BuildContextMenuForItemActions(Brareza.Common.GuidCollection itemGuids, ContextMenu menu)
		{
			foreach (IItem item in ItemHelper.GetItemsByInterface(typeof(IItemAction).GUID))
			{
				var action = item as IItemAction;
				if (action != null && action.DoesItemActionApply(itemGuids))
					menu.Items.Add(CreateContextMenuItemForItemAction(action, itemGuids, Guid.Empty));
			}
		}

		/// <summary>
		/// The menu entry running the action on the items: a callback entry carries "action guid:item guids" (comma separated),
		/// a window entry opens the action's callback data (its url) with the items appended.
		/// </summary>
		public static ContextMenuItem CreateContextMenuItemForItemAction(IItemAction action, Brareza.Common.GuidCollection itemGuids, Guid parentGuid)
		{
			string items = string.Join(",", itemGuids);
			ContextMenuItemTarget target;
			string data;
			switch (action.TargetType)
			{
				case ItemActionTarget.ItemCallback:
					target = ContextMenuItemTarget.ItemActionCallBack;
					data = action.Guid.ToString("B") + ":" + items;
					break;
				case ItemActionTarget.ModalDialog:
					target = ContextMenuItemTarget.ModalDialog;
					data = AppendItemGuids(action.CallbackData, items);
					break;
				case ItemActionTarget.VirtualWindow:
					target = ContextMenuItemTarget.VirtualWindow;
					data = AppendItemGuids(action.CallbackData, items);
					break;
				default:
					target = ContextMenuItemTarget.NewWindow;
					data = AppendItemGuids(action.CallbackData, items);
					break;
			}
			return new ContextMenuItem(action.Guid, action.Name, data, target, true);
		}

		private static string AppendItemGuids(string url, string items)
		{
			url = url ?? string.Empty;
			return url + (url.IndexOf('?') < 0 ? "?" : "&") + "ItemGuids=" + Uri.EscapeDataString(items);
		}

		public virtual bool IsCacheable { get { return true; } }

		public virtual bool IsReplicable { get { return false; } }

		protected virtual bool DefaultRestrictsItemReferenceDeletion { get { return false; } }

		public virtual bool CheckPermission(Guid permission) { return true; }

		public static bool ItemExists(Guid itemGuid)
		{
			return DatabaseAbilities.ExecuteScalarInt("select count(*) from [Item] where [Guid] = @guid", 0, "@guid", itemGuid) > 0;
		}

		public static ItemCollection GetItems(IEnumerable<Guid> itemGuids)
		{
			return GetItems(itemGuids, ItemLoadFlags.Default);
		}

		/// <summary>
		/// Loads the items in the order given; guids of items that do not exist are skipped.
		/// </summary>
		public static ItemCollection GetItems(IEnumerable<Guid> itemGuids, ItemLoadFlags flags)
		{
			var items = new ItemCollection();
			if (itemGuids == null)
				return items;
			foreach (Guid guid in itemGuids)
			{
				try
				{
					items.Add(GetItem(guid, flags));
				}
				catch (BrireRenItemNotFoundException)
				{
				}
			}
			return items;
		}

		/// <summary>
		/// Loads the items that exist; false when any of them could not be loaded.
		/// </summary>
		public static bool TryGetItems(IEnumerable<Guid> itemGuids, out IList<IItem> items)
		{
			var loaded = new ItemCollection();
			bool all = true;
			foreach (Guid guid in itemGuids)
			{
				IItem item = TryGetItem(guid);
				if (item != null)
					loaded.Add(item);
				else
					all = false;
			}
			items = loaded;
			return all;
		}
	}
}
