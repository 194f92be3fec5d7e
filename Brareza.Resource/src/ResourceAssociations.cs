using System;
using System.Data.SqlClient;
using System.Xml;

using Brareza.Common.Collections.Generic;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
	/// <summary>
	/// The resources associated with one resource through one association type; the resource is
	/// the parent end (Resources are its children) or the child end (Resources are its parents).
	/// </summary>
	[Serializable]
	public class ResourceAssociations : IResourceAssociations
	{
		private ResourceAssociationType m_type;
		private Guid m_typeGuid;
		private Guid m_resourceGuid;
		private bool m_isParent;
		private Set<Guid> m_resources = new Set<Guid>();

		public ResourceAssociationType ResourceAssociationType
		{
			get
			{
				if (m_type == null && m_typeGuid != Guid.Empty)
					m_type = Item.GetItem(m_typeGuid) as ResourceAssociationType;
				return m_type;
			}
		}

		public Guid ResourceAssociationTypeGuid
		{
			get { return m_typeGuid; }
		}

		public ISet<Guid> Resources
		{
			get { return m_resources; }
		}

		/// <summary>
		/// True when the association type allows one associated resource at most.
		/// </summary>
		public bool IsSingletonAssociation
		{
			get { return ResourceAssociationType != null && ResourceAssociationType.MaximumCardinality == 1; }
		}

		/// <summary>
		/// The one associated resource, or Guid.Empty; setting it replaces all associated
		/// resources (Guid.Empty leaves none).
		/// </summary>
		public Guid SingletonResource
		{
			get
			{
				foreach (Guid guid in m_resources)
					return guid;
				return Guid.Empty;
			}
			set
			{
				m_resources.Clear();
				if (value != Guid.Empty)
					m_resources.Add(value);
			}
		}

		public void Load(ResourceAssociationType resourceAssociationType, Guid resourceGuid, bool isParent)
		{
			m_type = resourceAssociationType;
			m_typeGuid = resourceAssociationType.Guid;
			m_resourceGuid = resourceGuid;
			m_isParent = isParent;
			m_resources.Clear();

			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(isParent
					? "select ChildResourceGuid from ResourceAssociation where ResourceAssociationTypeGuid = @typeGuid and ParentResourceGuid = @resourceGuid"
					: "select ParentResourceGuid from ResourceAssociation where ResourceAssociationTypeGuid = @typeGuid and ChildResourceGuid = @resourceGuid");
				cmd.Parameters.AddWithValue("@typeGuid", m_typeGuid);
				cmd.Parameters.AddWithValue("@resourceGuid", resourceGuid);
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						m_resources.Add(reader.GetGuid(0));
				}
			}
		}

		/// <summary>
		/// Replaces the stored associations of this type at this end with Resources.
		/// </summary>
		public void Save()
		{
			string end = m_isParent ? "ParentResourceGuid" : "ChildResourceGuid";
			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand delete = (SqlCommand)dbContext.CreateCommand("delete ResourceAssociation where ResourceAssociationTypeGuid = @typeGuid and " + end + " = @resourceGuid");
				delete.Parameters.AddWithValue("@typeGuid", m_typeGuid);
				delete.Parameters.AddWithValue("@resourceGuid", m_resourceGuid);
				delete.ExecuteNonQuery();

				foreach (Guid other in m_resources)
				{
					SqlCommand insert = (SqlCommand)dbContext.CreateCommand("insert into ResourceAssociation (ResourceAssociationTypeGuid, ParentResourceGuid, ChildResourceGuid) values (@typeGuid, @parentGuid, @childGuid)");
					insert.Parameters.AddWithValue("@typeGuid", m_typeGuid);
					insert.Parameters.AddWithValue("@parentGuid", m_isParent ? m_resourceGuid : other);
					insert.Parameters.AddWithValue("@childGuid", m_isParent ? other : m_resourceGuid);
					insert.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Reads a resourceAssociations node: resourceAssociation children name the associated
		/// resources by their resourceGuid attribute.
		/// </summary>
		public void Import(XmlNode resAssocNode)
		{
			m_resources.Clear();
			foreach (XmlNode node in resAssocNode.SelectNodes("resourceAssociation[@resourceGuid]"))
				m_resources.Add(new Guid(node.Attributes["resourceGuid"].Value));
		}

		public void Export(XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("resourceAssociations");
			xmlBuilder.WriteAttributeString("guid", m_typeGuid.ToString("B"));
			foreach (Guid guid in m_resources)
			{
				xmlBuilder.WriteStartElement("resourceAssociation");
				xmlBuilder.WriteAttributeString("resourceGuid", guid.ToString("B"));
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();
		}
	}
}
