using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;

namespace Brareza.Resource
{
	/// <summary>
	/// A resource: an item of a resource type, with the keys that identify it, its data class
	/// rows and its associations with other resources.
	/// </summary>
	[Serializable]
	public class ResourceItem : Brareza.NS.ResourceManagement.Resource, IResource
	{
		// Ids of the resource entries of context menus and item actions, by which callers find or
		// remove those entries.
		public static readonly Guid ResourceManagerContextMenuGuid = new Guid("94EB4F23-49C0-4D06-A125-EA82D3C3D68C");
		public static readonly Guid DeleteContextMenuGuid = new Guid("66CEC0F4-3BA0-482D-BD8B-EE412A0CA013");
		public static readonly Guid RenameContextMenuGuid = new Guid("D96CF1A9-7B97-43AF-AE7A-2E40608B9D39");
		public static readonly Guid MoveContextMenuGuid = new Guid("D9E71DFF-28D0-4DB8-B3AE-69195A2D5E02");
		public static readonly Guid MoveItemActionGuid = new Guid("E2A02461-32B6-42DB-A365-AA9C4E1655E5");

		private Guid m_resourceTypeGuid = Guid.Empty;
		private ResourceData m_data;
		private List<ResourceKey> m_keys = new List<ResourceKey>();
		private int m_managed;
		private int m_deleted;

		public ResourceItem()
		{
		}

		/// <summary>
		/// A resource of the given resource type.
		/// </summary>
		protected ResourceItem(Guid resourceTypeGuid)
		{
			m_resourceTypeGuid = resourceTypeGuid;
		}

		public virtual Guid ResourceTypeGuid
		{
			get { return m_resourceTypeGuid; }
			set { m_resourceTypeGuid = value; }
		}

		public IResourceData Data
		{
			get
			{
				if (m_data == null)
					m_data = new ResourceData(this);
				return m_data;
			}
		}

		/// <summary>
		/// The keys that identify the resource (e.g. "name.domain" of a user).
		/// </summary>
		public List<ResourceKey> Keys
		{
			get { return m_keys; }
		}

		/// <summary>
		/// The first key; setting it replaces any key of the same name and puts it first.
		/// </summary>
		public ResourceKey PrimaryKey
		{
			get { return m_keys.Count > 0 ? m_keys[0] : null; }
			set
			{
				m_keys.RemoveAll(delegate(ResourceKey key) { return key.Name == value.Name; });
				m_keys.Insert(0, value);
			}
		}

		public override void AddKey(ResourceKey key)
		{
			m_keys.Add(key);
		}

		/// <summary>
		/// 1 when an agent manages the resource, otherwise 0.
		/// </summary>
		public int Managed
		{
			get { return m_managed; }
			set { m_managed = value; }
		}

		/// <summary>
		/// 1 when the resource is marked deleted but kept (e.g. a retired site service).
		/// </summary>
		public int Deleted
		{
			get { return m_deleted; }
			set { m_deleted = value; }
		}

		public static new ResourceItem GetItem(Guid itemGuid)
		{
			return Item.GetItem(itemGuid) as ResourceItem;
		}

		/// <summary>
		/// The resource type whose instances are of this class, or Guid.Empty when none is.
		/// </summary>
		protected static Guid GetResourceTypeOfClass(Type resourceClass)
		{
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand("select Guid from ResourceType where ClassGuid = @classGuid");
				cmd.Parameters.AddWithValue("@classGuid", resourceClass.GUID);
				object guid = cmd.ExecuteScalar();
				return guid != null && guid != DBNull.Value ? (Guid)guid : Guid.Empty;
			}
		}

		public virtual string GenerateName()
		{
			return Name;
		}

		/// <summary>
		/// The tabs of the resource's type, in their order.
		/// </summary>
		public virtual GuidCollection GetResourceTabs(Hashtable args)
		{
			GuidCollection tabs = new GuidCollection();
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand("select TabGuid from ResourceTab where ResourceTypeGuid = @resourceTypeGuid order by Ordinal");
				cmd.Parameters.AddWithValue("@resourceTypeGuid", ResourceTypeGuid);
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						tabs.Add(reader.GetGuid(0));
				}
			}
			return tabs;
		}

		/// <summary>
		/// With hide set, drops the tabs (rows with Guid and Url) that show the generic inventory
		/// and event pages, which a down-level browser cannot show.
		/// </summary>
		protected DataTable RemoveDefaultInventoryAndEventTabsIfEmpty(bool hide, DataTable tabs)
		{
			if (!hide || !tabs.Columns.Contains("Url"))
				return tabs;
			foreach (DataRow row in tabs.Select())
			{
				string url = Convert.ToString(row["Url"]);
				if (url.IndexOf("Inventory", StringComparison.OrdinalIgnoreCase) >= 0 || url.IndexOf("Event", StringComparison.OrdinalIgnoreCase) >= 0)
					tabs.Rows.Remove(row);
			}
			return tabs;
		}

		public string GetSummaryPageUrl(Hashtable args)
		{
			return OnGetSummaryPageUrl(args);
		}

		/// <summary>
		/// The page that summarises the resource; by default its own page.
		/// </summary>
		protected virtual string OnGetSummaryPageUrl(Hashtable args)
		{
			return OnGetBaseUrl(args);
		}

		protected override void OnLoad()
		{
			base.OnLoad();

			m_data = null;
			m_keys.Clear();
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand("select ResourceTypeGuid from vResourceItem where Guid = @guid");
				cmd.Parameters.AddWithValue("@guid", Guid);
				object resourceTypeGuid = cmd.ExecuteScalar();
				if (resourceTypeGuid != null && resourceTypeGuid != DBNull.Value)
					m_resourceTypeGuid = (Guid)resourceTypeGuid;

				cmd = (SqlCommand)dbContext.CreateCommand("select KeyName, KeyValue from ResourceKey where ResourceGuid = @guid");
				cmd.Parameters.AddWithValue("@guid", Guid);
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						m_keys.Add(new ResourceKey(reader.GetString(0), reader.GetString(1)));
				}
			}
		}

		/// <summary>
		/// Writes the keys (values upper-cased, as ResourceKeysTable stores them) and the data
		/// and associations that were read.
		/// </summary>
		protected override void OnSave(bool bExistingItem)
		{
			base.OnSave(bExistingItem);

			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand("delete ResourceKey where ResourceGuid = @guid");
				cmd.Parameters.AddWithValue("@guid", Guid);
				cmd.ExecuteNonQuery();

				foreach (ResourceKey key in m_keys)
				{
					cmd = (SqlCommand)dbContext.CreateCommand("insert into ResourceKey (ResourceGuid, KeyName, KeyValue) values (@guid, @keyName, @keyValue)");
					cmd.Parameters.AddWithValue("@guid", Guid);
					cmd.Parameters.AddWithValue("@keyName", key.Name);
					cmd.Parameters.AddWithValue("@keyValue", key.Value.ToUpper());
					cmd.ExecuteNonQuery();
				}

				// Other resources of the type that hold one of these keys are duplicates of this one.
				DuplicateItemArgs duplicates = new DuplicateItemArgs();
				foreach (ResourceKey key in m_keys)
				{
					cmd = (SqlCommand)dbContext.CreateCommand("select distinct k.ResourceGuid from ResourceKey k join vResourceItem r on r.Guid = k.ResourceGuid " +
						"where r.ResourceTypeGuid = @type and k.ResourceGuid <> @guid and k.KeyName = @keyName and k.KeyValue = @keyValue");
					cmd.Parameters.AddWithValue("@type", ResourceTypeGuid);
					cmd.Parameters.AddWithValue("@guid", Guid);
					cmd.Parameters.AddWithValue("@keyName", key.Name);
					cmd.Parameters.AddWithValue("@keyValue", key.Value.ToUpper());
					using (SqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
							if (!duplicates.Duplicates.Contains(reader.GetGuid(0)))
								duplicates.Duplicates.Add(reader.GetGuid(0));
					}
				}
				if (duplicates.Duplicates.Count > 0)
					ResolveDuplicateItems(duplicates);
			}

			if (m_data != null)
				m_data.Save();
		}

		// Called on save with the other resources of the type that share a key with this one.
		protected virtual void ResolveDuplicateItems(DuplicateItemArgs args)
		{
		}

		/// <summary>
		/// Removes the resource's keys and its associations at either end.
		/// </summary>
		protected override void OnDelete()
		{
			base.OnDelete();

			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(
					"delete ResourceKey where ResourceGuid = @guid; delete ResourceAssociation where ParentResourceGuid = @guid or ChildResourceGuid = @guid");
				cmd.Parameters.AddWithValue("@guid", Guid);
				cmd.ExecuteNonQuery();
			}
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			XmlNode node = itemNode.SelectSingleNode("resource/typeGuid");
			if (node != null && node.InnerText.Length > 0)
				m_resourceTypeGuid = new Guid(node.InnerText);
			node = itemNode.SelectSingleNode("resource/managed");
			if (node != null && node.InnerText.Length > 0)
				m_managed = Int32.Parse(node.InnerText);
			node = itemNode.SelectSingleNode("resource/deleted");
			if (node != null && node.InnerText.Length > 0)
				m_deleted = Int32.Parse(node.InnerText);
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteStartElement("resource");
			xmlBuilder.WriteElementString("typeGuid", m_resourceTypeGuid.ToString());
			xmlBuilder.WriteElementString("managed", m_managed.ToString());
			xmlBuilder.WriteElementString("deleted", m_deleted.ToString());
			xmlBuilder.WriteEndElement();
		}

		/// <summary>
		/// Reads the resourceKeys (name and value attributes) and the resource data.
		/// </summary>
		protected override void OnImport(XmlNode itemNode)
		{
			base.OnImport(itemNode);

			XmlNodeList keyNodes = itemNode.SelectNodes("resourceKeys/resourceKey[@name][@value]");
			if (keyNodes.Count > 0)
			{
				m_keys.Clear();
				foreach (XmlNode keyNode in keyNodes)
					m_keys.Add(new ResourceKey(keyNode.Attributes["name"].Value, keyNode.Attributes["value"].Value.ToUpper()));
			}
			if (itemNode.SelectSingleNode("resourceData") != null)
				((ResourceData)Data).Import(itemNode);
		}

		protected override void OnExport(XmlTextWriter xmlBuilder)
		{
			base.OnExport(xmlBuilder);

			xmlBuilder.WriteStartElement("resourceKeys");
			foreach (ResourceKey key in m_keys)
			{
				xmlBuilder.WriteStartElement("resourceKey");
				xmlBuilder.WriteAttributeString("name", key.Name);
				xmlBuilder.WriteAttributeString("value", key.Value.ToUpper());
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();
			((ResourceData)Data).Export(xmlBuilder);
		}
	}
}
