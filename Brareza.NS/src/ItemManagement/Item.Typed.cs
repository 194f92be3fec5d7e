using System;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
	// Typed loading and the protected names under which derived items reach the item's own state.
	public partial class Item
	{
		private Guid _baseGuid;

		// The stored name and description, as set, whatever a derived item shows in their place.
		protected string m_name;
		protected string m_description;
		protected bool m_nameDirty;
		protected bool m_descriptionDirty;

		// The guid the item's localized strings are kept under: its own guid unless set otherwise.
		protected Guid m_baseGuid { get { return _baseGuid == Guid.Empty ? _guid : _baseGuid; } set { _baseGuid = value; } }
		protected Guid m_itemGuid { get { return _guid; } set { _guid = value; } }
		protected bool m_isCreated { get { return _isCreated; } set { _isCreated = value; } }
		protected DateTime m_CreatedDate { get { return _createdDate; } set { _createdDate = value; } }
		protected DateTime m_ModifiedDate { get { return _modifiedDate; } set { _modifiedDate = value; } }

		public Guid GetGuid()
		{
			return _guid;
		}

		public void UpdateItem(XmlElement updateTypeElement)
		{
			OnUpdateItem(updateTypeElement);
		}

		protected virtual void OnUpdateItem(XmlElement updateTypeElement) { }

		// The item stored under the alias.
		public static IItem GetItem(string alias)
		{
			object guid = Brareza.NS.DataAccessLayer.DatabaseAbilities.ExecuteScalar("select top 1 [Guid] from [Item] where [Alias] = @alias", "@alias", alias);
			if (!(guid is Guid))
				throw new Brareza.NS.Exceptions.BrireRenItemNotFoundException("No item has the alias '" + alias + "'.");
			return GetItem((Guid)guid);
		}

		public virtual bool CanClone()
		{
			return (ItemAttributes & ItemAttributes.NoClone) == 0;
		}

		// Tells the item scheduler the item changed: cached copies are dropped so scheduled work reads it afresh.
		protected void NotifyItemScheduler(ItemNotificationType notification)
		{
			InvalidateCachedItem(_guid);
		}

		public static string GetName(IItem item)
		{
			return item.Name;
		}

		// An uncreated instance of the class built with the constructor arguments, taking the item guid when it is created.
		public static Item CreateInstance(Guid classGuid, object[] args, Guid itemGuid)
		{
			Item item = (Item)Activator.CreateInstance(ClassActivator.GetType(classGuid), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, args, null);
			item.Guid = itemGuid;
			return item;
		}

		// An uncreated instance of T itself: the type is known, so the Class table is not read.
		public static T CreateInstance<T>() where T : Item
		{
			return (T)Activator.CreateInstance(typeof(T), true);
		}

		public static IList<T> GetItems<T>(IEnumerable<Guid> itemGuids) where T : class
		{
			return GetItems<T>(itemGuids, ItemLoadFlags.Default);
		}

		// Loads the items of type T in the order given; guids of missing items or of other types are skipped.
		public static IList<T> GetItems<T>(IEnumerable<Guid> itemGuids, ItemLoadFlags flags) where T : class
		{
			var items = new List<T>();
			foreach (IItem item in GetItems(itemGuids, flags))
			{
				T typed = item as T;
				if (typed != null)
					items.Add(typed);
			}
			return items;
		}

		// Loads the items of type T that exist; false when any of them could not be loaded as T.
		public static bool TryGetItems<T>(IEnumerable<Guid> itemGuids, ItemLoadFlags flags, out IList<T> items) where T : class
		{
			var loaded = new List<T>();
			bool all = true;
			foreach (Guid guid in itemGuids)
			{
				T item;
				if (TryGetItem(guid, flags, out item))
					loaded.Add(item);
				else
					all = false;
			}
			items = loaded;
			return all;
		}
	}
}
