using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml;

using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;

namespace Brareza.Resource
{
	/// <summary>
	/// A kind of association between resources of a parent resource type and of a child resource
	/// type, with the number of children a parent may have (-1: any number).
	/// </summary>
	[Serializable]
	public class ResourceAssociationType : Item
	{
		public const string KeepHistoryHEPName = "KeepHistory";

		private Guid m_parentResourceType = Guid.Empty;
		private Guid m_childResourceType = Guid.Empty;
		private int m_minimumCardinality = 0;
		private int m_maximumCardinality = -1;
		private bool m_isUserEditable = true;

		public Guid ParentResourceType
		{
			get { return m_parentResourceType; }
			set { m_parentResourceType = value; }
		}

		public Guid ChildResourceType
		{
			get { return m_childResourceType; }
			set { m_childResourceType = value; }
		}

		public int MinimumCardinality
		{
			get { return m_minimumCardinality; }
			set { m_minimumCardinality = value; }
		}

		public int MaximumCardinality
		{
			get { return m_maximumCardinality; }
			set { m_maximumCardinality = value; }
		}

		public bool IsUserEditable
		{
			get { return m_isUserEditable; }
			set { m_isUserEditable = value; }
		}

		/// <summary>
		/// The association types of a resource type: with asParent those where it is the parent
		/// type, otherwise those where it is the child type; inherited ones from its base types too
		/// when asked.
		/// </summary>
		public static ICollection<Guid> GetAssociationTypesForResourceType(Guid resourceTypeGuid, bool includeInherited, bool asParent)
		{
			return ResourceManagementCache.GetResourceTypeAssociations(resourceTypeGuid, asParent, includeInherited);
		}

		/// <summary>
		/// The association type items of a resource type (inherited ones too), at the parent end
		/// when asParent.
		/// </summary>
		public static ItemCollection GetResourceAssociationTypes(Guid resourceTypeGuid, bool asParent)
		{
			return Item.GetItems(GetAssociationTypesForResourceType(resourceTypeGuid, true, asParent));
		}

		/// <summary>
		/// The resources associated through this type with the resource, which is the parent end
		/// when isParent.
		/// </summary>
		public IResourceAssociations GetResourceAssociations(Guid resourceGuid, bool isParent)
		{
			ResourceAssociations associations = new ResourceAssociations();
			associations.Load(this, resourceGuid, isParent);
			return associations;
		}

		/// <summary>
		/// The name of an item, or the guid in text when there is no such item.
		/// </summary>
		public static string GetName(Guid itemGuid)
		{
			IItem item = Item.TryGetItem(itemGuid);
			return item != null ? item.Name : itemGuid.ToString("B");
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			XmlNode node = itemNode.SelectSingleNode("parentResourceTypeGuid");
			if (node != null) m_parentResourceType = new Guid(node.InnerText);
			node = itemNode.SelectSingleNode("childResourceTypeGuid");
			if (node != null) m_childResourceType = new Guid(node.InnerText);
			node = itemNode.SelectSingleNode("minimumCardinality");
			if (node != null) m_minimumCardinality = Int32.Parse(node.InnerText);
			node = itemNode.SelectSingleNode("maximumCardinality");
			if (node != null) m_maximumCardinality = Int32.Parse(node.InnerText);
			node = itemNode.SelectSingleNode("userEditable");
			if (node != null) m_isUserEditable = Boolean.Parse(node.InnerText);
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteElementString("parentResourceTypeGuid", m_parentResourceType.ToString());
			xmlBuilder.WriteElementString("childResourceTypeGuid", m_childResourceType.ToString());
			xmlBuilder.WriteElementString("minimumCardinality", m_minimumCardinality.ToString());
			xmlBuilder.WriteElementString("maximumCardinality", m_maximumCardinality.ToString());
			xmlBuilder.WriteElementString("userEditable", m_isUserEditable.ToString());
		}

		/// <summary>
		/// Keeps the type's row in ResourceAssociationType in step with the item.
		/// </summary>
		protected override void OnSave(bool bExistingItem)
		{
			base.OnSave(bExistingItem);

			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(@"
					if exists (select 1 from ResourceAssociationType where Guid = @guid)
						update ResourceAssociationType set ParentResourceTypeGuid = @parentGuid, ChildResourceTypeGuid = @childGuid,
							MinimumCardinality = @min, MaximumCardinality = @max where Guid = @guid
					else
						insert into ResourceAssociationType (Guid, ParentResourceTypeGuid, ChildResourceTypeGuid, MinimumCardinality, MaximumCardinality)
							values (@guid, @parentGuid, @childGuid, @min, @max)");
				cmd.Parameters.AddWithValue("@guid", Guid);
				cmd.Parameters.AddWithValue("@parentGuid", m_parentResourceType);
				cmd.Parameters.AddWithValue("@childGuid", m_childResourceType);
				cmd.Parameters.AddWithValue("@min", m_minimumCardinality);
				cmd.Parameters.AddWithValue("@max", m_maximumCardinality);
				cmd.ExecuteNonQuery();
			}
			ResourceManagementCache.InvalidateAssociationType(this);
		}

		/// <summary>
		/// Removes the type's row and every association of this type.
		/// </summary>
		protected override void OnDelete()
		{
			base.OnDelete();

			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(
					"delete ResourceAssociation where ResourceAssociationTypeGuid = @guid; delete ResourceAssociationType where Guid = @guid");
				cmd.Parameters.AddWithValue("@guid", Guid);
				cmd.ExecuteNonQuery();
			}
			ResourceManagementCache.InvalidateAssociationType(this);
		}
	}
}
