using System;
using System.Collections.Generic;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ItemManagement
{
	// How the item was loaded or created, and whether items that reference it keep it from being deleted.
	public partial class Item
	{
		private bool? _restrictsItemReferenceDeletion;

		/// <summary>
		/// The flags GetItem loaded the item with; an item made in code is writeable.
		/// </summary>
		public ItemLoadFlags ItemLoadFlags { get; protected set; } = ItemLoadFlags.Writeable;

		/// <summary>
		/// The item was created under a guid it was given, not a new one.
		/// </summary>
		public bool ItemIsCreatedWithPredefinedGuid { get; private set; }

		/// <summary>
		/// The item's last save created it.
		/// </summary>
		internal bool SaveCreated { get; private set; }

		/// <summary>
		/// While set, Delete refuses as long as other items reference the item.
		/// </summary>
		public bool RestrictsItemReferenceDeletion
		{
			get { return _restrictsItemReferenceDeletion ?? DefaultRestrictsItemReferenceDeletion; }
			set { _restrictsItemReferenceDeletion = value; }
		}

		// An uncreated instance of the type that takes the given item guid when it is created.
		public static Item CreateInstance(string assembly, string typeName, Guid itemGuid)
		{
			Item item = CreateInstance(assembly, typeName);
			item.Guid = itemGuid;
			return item;
		}

		public static T CreateInstance<T>(Guid itemGuid) where T : Item
		{
			T item = CreateInstance<T>();
			item.Guid = itemGuid;
			return item;
		}

		/// <summary>
		/// Refuses a change to an item that may not be modified.
		/// </summary>
		protected void ThrowIfProtected()
		{
			if (!CanModify())
				throw new InvalidOperationException("The item " + ToString(this) + " cannot be modified.");
		}

		/// <summary>
		/// The item without reading the database where OnlyIfCached is set: the cached instance, else null.
		/// Without the flag the item is loaded.
		/// </summary>
		public static T PeekGetItem<T>(Guid itemGuid, IEnumerable<Guid> permissions, ItemLoadFlags flags) where T : class
		{
			Item cached;
			if ((flags & ItemLoadFlags.OnlyIfCached) != 0)
				return CachedItems.TryGetValue(itemGuid, out cached) ? cached as T : null;
			return GetItem<T>(itemGuid, permissions, flags);
		}

		private void CheckReferenceDeletion()
		{
			if (RestrictsItemReferenceDeletion
				&& DatabaseAbilities.ExecuteScalarInt("select count(*) from ItemReference where [ChildItemGuid] = @guid", 0, "@guid", _guid) > 0)
				throw new InvalidOperationException("The item " + ToString(this) + " is referenced by other items and cannot be deleted.");
		}
	}
}
