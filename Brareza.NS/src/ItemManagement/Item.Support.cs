using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.Common;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Item helpers used across the server: creating, importing and finding items, their folders, console menu ids and state.
	/// </summary>
	public partial class Item
	{
		public const string NAMEREF = "item.name";
		public const string DESCRIPTIONREF = "item.description";

		public static readonly Guid ItemOpenContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A01");
		public static readonly Guid ItemOpenInNewWindowContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A02");
		public static readonly Guid ItemDeleteContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A03");
		public static readonly Guid ItemExportContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A04");
		public static readonly Guid ItemPropertiesContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A05");
		public static readonly Guid ItemCloneContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A06");
		public static readonly Guid ItemMoveContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A07");
		public static readonly Guid ItemRenameContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A08");
		public static readonly Guid ItemViewAsXMLContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A09");
		public static readonly Guid ItemEnableDisableContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A0A");
		public static readonly Guid ItemActionsContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A0B");
		public static readonly Guid ItemSecurityContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A0C");
		public static readonly Guid ItemShortCutContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A0D");
		public static readonly Guid ItemNewMenuContextMenuGuid = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A0E");

		/// <summary>
		/// Returned from OnMenuCallback to have the console refresh the tree node showing the item.
		/// </summary>
		public static readonly Guid RefreshCurrentTreeNode = new Guid("7A3C5E10-2B4D-4F61-8E9A-0C1D2E3F4A0F");

		/// <summary>
		/// Deletes each item; when one fails the handler is told, and it returns whether to go on with the rest.
		/// </summary>
		public static void DeleteItems(IEnumerable<Guid> itemGuids, Func<Guid, Exception, bool> onError)
		{
			foreach (Guid guid in itemGuids)
			{
				try
				{
					DeleteItem(guid);
				}
				catch (Exception ex)
				{
					if (onError == null || !onError(guid, ex))
						throw;
				}
			}
		}

		/// <summary>
		/// States an item can be in (see Is).
		/// </summary>
		public enum EInternalState
		{
			IsNew,
			IsReadOnly,
			IsDeleted,
			IsInTransaction,
			IsReplicable
		}

		/// <summary>
		/// How an installed item is treated when its product is upgraded.
		/// </summary>
		public enum UpgradeMode
		{
			Disabled,
			UpgradeOnly
		}

		[NonSerialized]
		private bool _isDeleted, _isSaving;

		public bool Is(EInternalState state)
		{
			switch (state)
			{
				case EInternalState.IsNew: return !_isCreated;
				case EInternalState.IsReadOnly: return (ItemAttributes & ItemAttributes.NoModify) != 0;
				case EInternalState.IsDeleted: return _isDeleted;
				case EInternalState.IsInTransaction: return _isSaving;
				case EInternalState.IsReplicable: return IsReplicable;
				default: return false;
			}
		}

		/// <summary>
		/// The guid whose security descriptor guards the item: its own.
		/// </summary>
		public virtual Guid SecurityGuid
		{
			get { return Guid; }
		}

		/// <summary>
		/// Loads the item after checking that the user holds each permission given on it (unless the flags ignore security);
		/// BrireRenUnauthorizedAccessException when one is missing.
		/// </summary>
		public static IItem GetItem(Guid itemGuid, IEnumerable<Guid> permissions, ItemLoadFlags flags)
		{
			if (permissions != null && (flags & ItemLoadFlags.IgnoreSecurity) == 0)
				foreach (Guid permission in permissions)
					if (!Brareza.NS.Security.SecurityCache.Demand(itemGuid, permission))
						throw new BrireRenUnauthorizedAccessException("Access to item " + itemGuid.ToString("B") + " is denied.");
			return GetItem(itemGuid, flags);
		}

		// False (no exception) when no item of that guid and type exists or a permission is missing.
		public static bool TryGetItem<T>(Guid itemGuid, IEnumerable<Guid> permissions, ItemLoadFlags flags, out T item) where T : class
		{
			try
			{
				item = GetItem(itemGuid, permissions, flags) as T;
			}
			catch (BrireRenItemNotFoundException)
			{
				item = null;
			}
			catch (BrireRenUnauthorizedAccessException)
			{
				item = null;
			}
			return item != null;
		}

		public static T GetItem<T>(Guid itemGuid, IEnumerable<Guid> permissions) where T : class
		{
			return GetItem(itemGuid, permissions, ItemLoadFlags.Default) as T;
		}

		public static T GetItem<T>(Guid itemGuid, IEnumerable<Guid> permissions, ItemLoadFlags flags) where T : class
		{
			return GetItem(itemGuid, permissions, flags) as T;
		}

		public virtual bool CanModify()
		{
			return (ItemAttributes & ItemAttributes.NoModify) == 0;
		}

		public virtual bool CanDelete()
		{
			return (ItemAttributes & ItemAttributes.NoDelete) == 0;
		}

		/// <summary>
		/// A new item of the class, created in the product (with the guid given, else a new one).
		/// </summary>
		public static IItem CreateItem(Guid productGuid, Guid classGuid)
		{
			return CreateItem(productGuid, classGuid, Guid.Empty);
		}

		public static IItem CreateItem(Guid productGuid, Guid classGuid, Guid itemGuid)
		{
			Item item = CreateInstance(classGuid);
			item.Guid = itemGuid;
			item.Create(productGuid);
			return item;
		}

		/// <summary>
		/// Creates the item an item element describes (its classGuid attribute), reads its state and saves it.
		/// </summary>
		public static IItem ImportItem(XmlNode itemNode)
		{
			var element = (XmlElement)itemNode;
			Guid classGuid;
			if (!Guid.TryParse(element.GetAttribute("classGuid"), out classGuid))
				throw new BrireRenXmlSchemaException("The item element has no classGuid attribute.");
			Item item = CreateInstance(classGuid);
			item.Import(itemNode);
			item.Save();
			return item;
		}

		/// <summary>
		/// The registered type of the class.
		/// </summary>
		public static Type GetClassType(Guid classGuid)
		{
			return ClassActivator.GetType(classGuid);
		}

		/// <summary>
		/// Forgets the item's stored replication hash, so the next GetHashString computes it anew.
		/// </summary>
		public static void InvalidateCachedHashStrings(Guid itemGuid)
		{
			DatabaseAbilities.ExecuteNonQuery(System.Data.CommandType.Text, "update ItemReplication set HashString = null where ItemGuid = @guid", "@guid", itemGuid);
		}

		public static void RemoveFromItemCache(Guid itemGuid)
		{
			InvalidateCachedItem(itemGuid);
		}

		public static void InvalidateCachedItems(IEnumerable<Guid> itemGuids)
		{
			foreach (Guid guid in itemGuids)
				InvalidateCachedItem(guid);
		}

		/// <summary>
		/// The given guids that name existing items, in order.
		/// </summary>
		public static IList<Guid> ItemsExist(IEnumerable<Guid> itemGuids)
		{
			var existing = new List<Guid>();
			foreach (Guid guid in itemGuids)
				if (ItemExists(guid))
					existing.Add(guid);
			return existing;
		}

		/// <summary>
		/// True when the item exists and belongs to an installed product.
		/// </summary>
		public static bool ItemInstalled(Guid itemGuid)
		{
			return DatabaseAbilities.ExecuteScalarInt("select count(*) from vInstalledItem where [Guid] = @guid", 0, "@guid", itemGuid) > 0;
		}

		/// <summary>
		/// The name stored with the item, not localized.
		/// </summary>
		public static string GetInvariantName(Guid itemGuid)
		{
			return GetName(itemGuid);
		}

		public static Guid? GetParentFolderGuidNullable(Guid itemGuid)
		{
			object parent = DatabaseAbilities.ExecuteScalar("select ParentFolderGuid from ItemFolder where ItemGuid = @guid", "@guid", itemGuid);
			return parent == null ? (Guid?)null : (Guid)parent;
		}

		public static Guid GetParentFolderGuid(Guid itemGuid)
		{
			return GetParentFolderGuidNullable(itemGuid) ?? Guid.Empty;
		}

		/// <summary>
		/// The folders above the item, nearest first; includeSelf puts the item itself first.
		/// </summary>
		public static GuidCollection GetAncestors(Guid itemGuid, bool includeSelf)
		{
			var ancestors = new GuidCollection();
			if (includeSelf)
				ancestors.Add(itemGuid);
			Guid? parent = GetParentFolderGuidNullable(itemGuid);
			while (parent.HasValue && parent.Value != Guid.Empty && !ancestors.Contains(parent.Value))
			{
				ancestors.Add(parent.Value);
				parent = GetParentFolderGuidNullable(parent.Value);
			}
			return ancestors;
		}
	}
}
