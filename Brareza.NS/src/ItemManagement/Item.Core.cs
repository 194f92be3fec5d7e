using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Brareza.Common;
using Brareza.Common.Collections.Generic;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.Exceptions;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Base of every server item: identity, names and attributes, its XML state and its row in the Item table.
	/// Derived items add their own state through OnToXml/OnFromXml.
	/// </summary>
	[Serializable]
	public partial class Item : IItem
	{
		private Guid _guid;
		private bool _isCreated;
		private DateTime _createdDate, _modifiedDate;
		private string _createdBy, _modifiedBy;

		public Guid Guid { get { return _guid; } protected set { _guid = value; } }
		public virtual Guid ClassGuid { get { return GetType().GUID; } }
		public string Alias { get; set; }
		public Guid ParentFolderGuid { get; protected set; }
		public Guid OwnerNSGuid { get; protected set; }
		public Guid ProductGuid { get; protected set; }
		public IProduct Product { get { return ProductGuid == Guid.Empty ? null : TryGetItem(ProductGuid) as IProduct; } }
		public virtual string Name { get { return m_name; } set { m_name = value; } }
		public virtual string Description { get { return m_description; } set { m_description = value; } }
		public ItemAttributes ItemAttributes { get; set; }
		public bool IsCreated { get { return _isCreated; } }
		public DateTime CreatedDate { get { return _createdDate; } }
		public string CreatedBy { get { return _createdBy; } }
		public DateTime ModifiedDate { get { return _modifiedDate; } }
		public string ModifiedBy { get { return _modifiedBy; } }

		#region Lifetime

		public virtual void Create(Guid solnGuid)
		{
			if (_guid == Guid.Empty)
				_guid = Guid.NewGuid();
			else
				ItemIsCreatedWithPredefinedGuid = true;
			ProductGuid = solnGuid;
			_isCreated = true;
			_createdDate = _modifiedDate = DateTime.UtcNow;
			_createdBy = _modifiedBy = Environment.UserName;
			OnCreate();
		}

		public virtual void Load(Guid itemGuid)
		{
			string state = null;
			DatabaseAbilities.ExecuteContainer("select [State] from [Item] where [Guid] = @guid", new object(),
				(reader, o) => state = reader.IsDBNull(0) ? null : reader.GetString(0), "@guid", itemGuid);
			if (state == null)
				throw new BrireRenItemNotFoundException("The item " + itemGuid.ToString("B") + " does not exist.");
			Import(state);
			OnLoad();
		}

		public virtual void Save()
		{
			_isSaving = true;
			try
			{
				SaveCore();
			}
			finally
			{
				_isSaving = false;
			}
		}

		private void SaveCore()
		{
			bool isNew = !_isCreated;
			SaveCreated = isNew;
			if (isNew)
				Create(ProductGuid);
			_modifiedDate = DateTime.UtcNow;
			_modifiedBy = Environment.UserName;
			OnSave(!isNew);
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
				"update [Item] set [ClassGuid]=@class, [ProductGuid]=@product, [Name]=@name, [Description]=@desc, [State]=@state, [Attributes]=@attr, [ModifiedDate]=getdate() where [Guid]=@guid" + Environment.NewLine +
				"if @@rowcount = 0 insert into [Item] ([Guid],[ClassGuid],[ProductGuid],[Name],[Description],[State],[Attributes],[CreatedDate],[ModifiedDate]) values (@guid,@class,@product,@name,@desc,@state,@attr,getdate(),getdate())",
				"@guid", _guid, "@class", ClassGuid, "@product", ProductGuid, "@name", Name ?? string.Empty, "@desc", Description ?? string.Empty, "@state", Export(), "@attr", (int)ItemAttributes);
			if (ParentFolderGuid != Guid.Empty)
				Folder.MoveToFolder(_guid, ParentFolderGuid);
			SaveReferences();
			OnSaveCommit();
			InvalidateCachedItem(_guid);
		}

		public virtual void Delete()
		{
			if ((ItemAttributes & ItemAttributes.NoDelete) != 0)
				throw new InvalidOperationException("The item " + ToString(this) + " cannot be deleted.");
			CheckReferenceDeletion();
			OnPreDelete();
			OnDelete();
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "delete from [Item] where [Guid]=@guid", "@guid", _guid);
			OnDeleteCommit();
			_isDeleted = true;
			InvalidateCachedItem(_guid);
		}

		public virtual void Clone()
		{
			if ((ItemAttributes & ItemAttributes.NoClone) != 0)
				throw new InvalidOperationException("The item " + ToString(this) + " cannot be cloned.");
			_guid = Guid.NewGuid();
			_isCreated = false;
			OnClone();
		}

		public virtual void MoveToFolder(Guid parentFolderGuid)
		{
			OnPreMoveToFolder(ParentFolderGuid, parentFolderGuid);
			ParentFolderGuid = parentFolderGuid;
			OnMoveToFolder(parentFolderGuid);
		}

		#endregion

		#region XML

		public void Import(string itemXml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(itemXml);
			Import(doc.DocumentElement);
		}

		public virtual void Import(XmlNode itemNode)
		{
			using (Brareza.NS.Serialization.SerializationContext.EnterImport())
				ImportCore(itemNode);
		}

		private void ImportCore(XmlNode itemNode)
		{
			OnPreImport(itemNode);
			FromXml(itemNode);
			OnImport(itemNode);
			OnPostImport(itemNode);
		}

		/// <summary>
		/// Reads the item element: guid and names from attributes and children, then the derived state.
		/// </summary>
		protected void FromXml(XmlNode itemNode)
		{
			var element = (XmlElement)itemNode;
			Guid guid;
			if (Guid.TryParse(element.GetAttribute("guid"), out guid))
				_guid = guid;
			_isCreated = _guid != Guid.Empty;
			Name = ChildText(element, "name") ?? element.GetAttribute("name");
			Description = ChildText(element, "description") ?? string.Empty;
			Alias = ChildText(element, "alias");
			if (Guid.TryParse(ChildText(element, "parentFolderGuid"), out guid))
				ParentFolderGuid = guid;
			if (Guid.TryParse(ChildText(element, "productGuid"), out guid))
				ProductGuid = guid;
			if (Guid.TryParse(ChildText(element, "ownerNSGuid"), out guid))
				OwnerNSGuid = guid;
			int attributes;
			if (int.TryParse(element.GetAttribute("attributes"), out attributes))
				ItemAttributes = (ItemAttributes)attributes;
			ReadSchedule(element);
			ReadHierarchyEditableStates(element);
			OnFromXml(itemNode);
		}

		private static string ChildText(XmlElement element, string name)
		{
			XmlNode child = element.SelectSingleNode(name);
			return child == null ? null : child.InnerText;
		}

		public string Export()
		{
			var sb = new StringBuilder();
			using (var writer = new XmlTextWriter(new StringWriter(sb)))
			{
				ToXml(writer, true);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes the item element; derived items write their state inside it through OnToXml (and, on export, OnExport).
		/// </summary>
		public void ToXml(XmlTextWriter writer, bool export = false)
		{
			writer.WriteStartElement("item");
			writer.WriteAttributeString("guid", _guid.ToString("B"));
			writer.WriteAttributeString("classGuid", ClassGuid.ToString("B"));
			writer.WriteAttributeString("attributes", ((int)ItemAttributes).ToString());
			writer.WriteElementString("name", Name ?? string.Empty);
			writer.WriteElementString("description", Description ?? string.Empty);
			if (Alias != null)
				writer.WriteElementString("alias", Alias);
			if (ParentFolderGuid != Guid.Empty)
				writer.WriteElementString("parentFolderGuid", ParentFolderGuid.ToString("B"));
			if (ProductGuid != Guid.Empty)
				writer.WriteElementString("productGuid", ProductGuid.ToString("B"));
			if (OwnerNSGuid != Guid.Empty)
				writer.WriteElementString("ownerNSGuid", OwnerNSGuid.ToString("B"));
			WriteSchedule(writer);
			WriteHierarchyEditableStates(writer);
			OnToXml(writer);
			if (export)
				OnExport(writer);
			writer.WriteEndElement();
		}

		#endregion

		#region Overridables

		protected virtual void OnToXml(XmlTextWriter writer) { }
		protected virtual void OnFromXml(XmlNode itemNode) { }
		protected virtual void OnFromLegacyXml(XmlNode itemNode) { }
		protected virtual void OnPreImport(XmlNode itemNode) { }
		protected virtual void OnImport(XmlNode itemNode) { }
		protected virtual void OnImportLegacy(XmlNode itemNode) { }
		protected virtual void OnPostImport(XmlNode itemNode) { }
		protected virtual void OnPreImportItemLocalizations(XmlNode itemNode) { }
		protected virtual void OnExport(XmlTextWriter writer) { }
		protected virtual void OnSaveState(XmlTextWriter writer) { }
		protected virtual void OnRestoreState(XmlElement state) { }
		protected virtual void OnCreate() { }
		protected virtual void OnLoad() { }
		protected virtual void OnSave(bool bExistingItem) { }
		protected virtual void OnSaveCommit() { }
		protected virtual void OnPreDelete() { }
		protected virtual void OnDelete() { }
		protected virtual void OnDeleteCommit() { }
		protected virtual void OnClone() { }
		protected virtual void OnPreMoveToFolder(Guid oldParentFolderGuid, Guid newParentFolderGuid) { }
		protected virtual void OnMoveToFolder(Guid parentFolderGuid) { }
		protected virtual string OnGetHashString() { return Export(); }

		/// <summary>
		/// The hash of the item's state (OnGetHashString), also stored as the item's replication hash.
		/// </summary>
		public string GetHashString()
		{
			string hash;
			using (Brareza.NS.Serialization.SerializationContext.EnterHashing())
			using (var sha = System.Security.Cryptography.SHA256.Create())
				hash = Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(OnGetHashString() ?? string.Empty)));
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "update ItemReplication set HashString = @hash where ItemGuid = @guid", "@hash", hash, "@guid", _guid);
			return hash;
		}

		/// <summary>
		/// Called by the scheduler when one of the item's schedules fires.
		/// </summary>
		public virtual void OnSchedule(string identifier) { }

		public virtual GuidCollection GetDependentItems() { return new GuidCollection(); }
		public virtual Brareza.Common.Collections.Generic.ISet<Guid> GetMandatoryItems() { return new Set<Guid>(); }

		#endregion

		#region Static access

		/// <summary>
		/// Creates an uncreated instance of the class the guid names (its row in the Class table).
		/// </summary>
		public static Item CreateInstance(Guid classGuid)
		{
			return (Item)ClassActivator.CreateInstance(classGuid);
		}

		public static Item CreateInstance(string assembly, string typeName)
		{
			return (Item)ClassActivator.CreateInstance(assembly, typeName);
		}

		public static IItem GetItem(Guid itemGuid)
		{
			return GetItem(itemGuid, ItemLoadFlags.Default);
		}

		/// <summary>
		/// The cached instance where there is one (see CachedItems), else the item read from the database.
		/// </summary>
		public static IItem GetItem(Guid itemGuid, ItemLoadFlags flags)
		{
			bool useCache = (flags & (ItemLoadFlags.NoCache | ItemLoadFlags.Writeable)) == 0;
			Item cached;
			if (useCache && CachedItems.TryGetValue(itemGuid, out cached))
				return cached;
			Guid classGuid = Guid.Empty;
			DatabaseAbilities.ExecuteContainer("select [ClassGuid] from [Item] where [Guid] = @guid", new object(),
				(reader, o) => classGuid = reader.GetGuid(0), "@guid", itemGuid);
			if (classGuid == Guid.Empty)
				throw new BrireRenItemNotFoundException("The item " + itemGuid.ToString("B") + " does not exist.");
			Item item = CreateInstance(classGuid);
			item.ItemLoadFlags = flags;
			item.Load(itemGuid);
			return useCache && item.IsCacheable ? CachedItems.GetOrAdd(itemGuid, item) : item;
		}

		public static T GetItem<T>(Guid itemGuid) where T : class
		{
			return GetItem(itemGuid) as T;
		}

		public static T GetItem<T>(Guid itemGuid, ItemLoadFlags flags) where T : class
		{
			return GetItem(itemGuid, flags) as T;
		}

		public static IItem TryGetItem(Guid itemGuid)
		{
			IItem item;
			return TryGetItem(itemGuid, out item) ? item : null;
		}

		/// <summary>
		/// False (no exception) when no item of that guid and type exists.
		/// </summary>
		public static bool TryGetItem<T>(Guid itemGuid, out T item) where T : class
		{
			try
			{
				item = GetItem(itemGuid) as T;
			}
			catch (BrireRenItemNotFoundException)
			{
				item = null;
			}
			return item != null;
		}

		public static bool TryGetItem<T>(Guid itemGuid, ItemLoadFlags flags, out T item) where T : class
		{
			try
			{
				item = GetItem(itemGuid, flags) as T;
			}
			catch (BrireRenItemNotFoundException)
			{
				item = null;
			}
			return item != null;
		}

		public static string GetName(Guid itemGuid)
		{
			object name = DatabaseAbilities.ExecuteScalar("select [Name] from [Item] where [Guid] = @guid", "@guid", itemGuid);
			return name as string;
		}

		public static void DeleteItem(Guid itemGuid)
		{
			IItem item;
			if (TryGetItem(itemGuid, out item))
				item.Delete();
		}

		public static string ToString(IItem item)
		{
			return item == null ? "<null>" : "'" + item.Name + "' " + item.Guid.ToString("B");
		}

		public static string ToString(Guid itemGuid, string name)
		{
			return "'" + name + "' " + itemGuid.ToString("B");
		}

		public override string ToString()
		{
			return ToString(this);
		}

		#endregion
	}
}
