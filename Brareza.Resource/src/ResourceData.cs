using System;
using System.Xml;

using Brareza.Common;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
	/// <summary>
	/// The data class tables and the associations of one resource; each part is read from the
	/// database the first time it is asked for, and Save writes back what was read.
	/// </summary>
	[Serializable]
	public class ResourceData : IResourceDataEx
	{
		private ResourceItem m_resource;
		private ResourceDataTableCollection m_tables;
		private ResourceAssociationsCollection m_parentAssociations;
		private ResourceAssociationsCollection m_childAssociations;

		public ResourceData(ResourceItem resource)
		{
			m_resource = resource;
		}

		private GuidCollection DataClassGuids
		{
			get { return ResourceTypeItem.GetDataClasses(m_resource.ResourceTypeGuid, true); }
		}

		public ResourceDataTableCollection Tables
		{
			get
			{
				if (m_tables == null)
					m_tables = new ResourceDataTableCollection(m_resource.Guid, DataClassGuids);
				return m_tables;
			}
		}

		public ItemCollection ResourceDataClasses
		{
			get { return Item.GetItems(DataClassGuids); }
		}

		/// <summary>
		/// The associations where this resource is the parent, one entry per association type of
		/// its resource type.
		/// </summary>
		public ResourceAssociationsCollection ParentResourceAssociations
		{
			get
			{
				if (m_parentAssociations == null)
					m_parentAssociations = LoadAssociations(true);
				return m_parentAssociations;
			}
		}

		/// <summary>
		/// The associations where this resource is the child.
		/// </summary>
		public ResourceAssociationsCollection ChildResourceAssociations
		{
			get
			{
				if (m_childAssociations == null)
					m_childAssociations = LoadAssociations(false);
				return m_childAssociations;
			}
		}

		public IResourceAssociations GetParentResourceAssociations(Guid guidResourceAssociationType)
		{
			return ParentResourceAssociations[guidResourceAssociationType];
		}

		public IResourceAssociations GetChildResourceAssociations(Guid guidResourceAssociationType)
		{
			return ChildResourceAssociations[guidResourceAssociationType];
		}

		private ResourceAssociationsCollection LoadAssociations(bool isParent)
		{
			ResourceAssociationsCollection collection = new ResourceAssociationsCollection();
			foreach (Guid typeGuid in ResourceAssociationType.GetAssociationTypesForResourceType(m_resource.ResourceTypeGuid, true, isParent))
			{
				ResourceAssociationType type = Item.GetItem(typeGuid) as ResourceAssociationType;
				if (type == null)
					continue;
				ResourceAssociations associations = new ResourceAssociations();
				associations.Load(type, m_resource.Guid, isParent);
				collection.Add(associations);
			}
			return collection;
		}

		/// <summary>
		/// Writes the tables and associations that were read.
		/// </summary>
		internal void Save()
		{
			if (m_tables != null)
			{
				foreach (ResourceDataTable table in m_tables)
					table.Save();
			}
			SaveAssociations(m_parentAssociations);
			SaveAssociations(m_childAssociations);
		}

		private static void SaveAssociations(ResourceAssociationsCollection collection)
		{
			if (collection == null)
				return;
			foreach (IResourceAssociations associations in collection)
				associations.Save();
		}

		/// <summary>
		/// Reads the resourceData node of an item node (or the node itself): dataclass rows and
		/// parent and child associations; parts the node leaves out stay as they are.
		/// </summary>
		public void Import(XmlNode itemNode)
		{
			XmlNode dataNode = itemNode.SelectSingleNode("resourceData") ?? itemNode;

			foreach (XmlNode node in dataNode.SelectNodes("dataclasses/dataclass[@guid]"))
			{
				ResourceDataTable table = Tables[new Guid(node.Attributes["guid"].Value)];
				if (table != null)
					table.Import(node);
			}
			ImportAssociations(dataNode.SelectNodes("parentResourceAssociations/resourceAssociations[@guid]"), ParentResourceAssociations);
			ImportAssociations(dataNode.SelectNodes("childResourceAssociations/resourceAssociations[@guid]"), ChildResourceAssociations);
		}

		private static void ImportAssociations(XmlNodeList nodes, ResourceAssociationsCollection collection)
		{
			foreach (XmlNode node in nodes)
			{
				IResourceAssociations associations = collection[new Guid(node.Attributes["guid"].Value)];
				if (associations != null)
					associations.Import(node);
			}
		}

		/// <summary>
		/// Writes a resourceData element that Import reads back.
		/// </summary>
		public void Export(XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("resourceData");

			xmlBuilder.WriteStartElement("dataclasses");
			foreach (Guid dataClassGuid in DataClassGuids)
			{
				ResourceDataTable table = Tables[dataClassGuid];
				if (table != null)
					table.Export(xmlBuilder);
			}
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("parentResourceAssociations");
			foreach (IResourceAssociations associations in ParentResourceAssociations)
				associations.Export(xmlBuilder);
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteStartElement("childResourceAssociations");
			foreach (IResourceAssociations associations in ChildResourceAssociations)
				associations.Export(xmlBuilder);
			xmlBuilder.WriteEndElement();

			xmlBuilder.WriteEndElement();
		}
	}
}
