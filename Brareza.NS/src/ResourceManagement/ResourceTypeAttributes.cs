using System;
using System.Data;
using System.Xml;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ResourceManagement
{
	// The attributes of a resource type, kept in the ResourceTypeAttribute table and in the type's item XML:
	// whether its resources are partitioned into a table of their own, how they are presented, and the
	// names of the table, views and procedures made for the type (from its name).
	[Serializable]
	public class ResourceTypeAttributes
	{
		private const string XmlElementName = "resourceTypeAttributes";

		public Guid ResourceTypeGuid { get; set; }
		public string ResourceTypeName { get; set; }
		public bool IsPartitioned { get; set; }
		public ResourcePresentationType PresentationType { get; set; }

		// Object names: the type name with runs of two spaces, spaces, slashes and dots made underscores.
		private string ObjectName
		{
			get { return (ResourceTypeName ?? string.Empty).Replace("  ", "_").Replace(' ', '_').Replace('/', '_').Replace('.', '_'); }
		}

		private string View(string suffix)
		{
			return Escape("vRM_" + ObjectName + suffix);
		}

		private string Proc(string suffix)
		{
			return Escape("spRM_" + ObjectName + "_" + suffix);
		}

		private static string Escape(string name)
		{
			return "dbo.[" + name.Replace("]", "]]") + "]";
		}

		public string PartitionedResourceTableName { get { return "RM_Resource" + ObjectName; } }

		public string ResourceViewNameEscaped { get { return View(string.Empty); } }
		public string ResourceItemViewNameEscaped { get { return View("Item"); } }
		public string ResourceExactTypeViewNameEscaped { get { return View("ExactType"); } }
		public string ResourceItemExactTypeViewNameEscaped { get { return View("ItemExactType"); } }
		public string ResourceHierarchyViewNameEscaped { get { return View("Hierarchy"); } }
		public string ResourceItemHierarchyViewNameEscaped { get { return View("ItemHierarchy"); } }
		public string ResourceNonLocalizedViewNameEscaped { get { return View("NonLocalized"); } }
		public string PartitionedResourceTypeViewNameEscaped { get { return View("Partitioned"); } }
		public string PartitionedResourceItemViewNameEscaped { get { return View("PartitionedItem"); } }

		public string LookupResourcesByKeysProcNameEscaped { get { return Proc("LookupByKeys"); } }
		public string LookupResourcesByBulkKeysProcNameEscaped { get { return Proc("LookupByBulkKeys"); } }
		public string LookupResourcesByKeysExactTypeProcNameEscaped { get { return Proc("LookupByKeysExactType"); } }
		public string LookupResourcesByKeysHierarchyProcNameEscaped { get { return Proc("LookupByKeysHierarchy"); } }
		public string DeletePartitionedResourceSqlProcNameEscaped { get { return Proc("Delete"); } }
		public string UpdatePartitionedResourceSqlProcNameEscaped { get { return Proc("Update"); } }
		public string LoadPartitionedResourceSqlProcNameEscaped { get { return Proc("Load"); } }
		public string MovePartitionedResourceToFolderSqlProcNameEscaped { get { return Proc("MoveToFolder"); } }
		public string LoadPartitionedResourceFromKeySqlProcNameEscaped { get { return Proc("LoadFromKey"); } }
		public string GetPartitionedResourceBasicInfoSqlProcNameEscaped { get { return Proc("GetBasicInfo"); } }
		public string LoadAllSqlProcNameEscaped { get { return Proc("LoadAll"); } }
		public string UpdatePartitionedResourceIsManagedSqlProcNameEscaped { get { return Proc("UpdateIsManaged"); } }
		public string MessagingLoadSqlProcNameEscaped { get { return Proc("MessagingLoad"); } }

		// Reads <resourceTypeAttributes isPartitioned=".." presentationType=".."/> under the item node; absent values keep theirs.
		public void LoadFromXml(XmlNode itemNode)
		{
			XmlElement element = itemNode.SelectSingleNode(XmlElementName) as XmlElement;
			if (element == null)
				return;
			if (element.HasAttribute("isPartitioned"))
				IsPartitioned = XmlConvert.ToBoolean(element.GetAttribute("isPartitioned"));
			if (element.HasAttribute("presentationType"))
				PresentationType = (ResourcePresentationType)Enum.Parse(typeof(ResourcePresentationType), element.GetAttribute("presentationType"), true);
		}

		public void ExportToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement(XmlElementName);
			writer.WriteAttributeString("isPartitioned", XmlConvert.ToString(IsPartitioned));
			writer.WriteAttributeString("presentationType", PresentationType.ToString());
			writer.WriteEndElement();
		}

		// The stored attributes of the type; defaults (not partitioned, presented per resource) when none are stored.
		public static ResourceTypeAttributes Load(Guid resourceTypeGuid)
		{
			return DatabaseAbilities.ExecuteContainer("select ResourceTypeName, IsPartitioned, PresentationType from ResourceTypeAttribute where ResourceTypeGuid = @guid",
				new ResourceTypeAttributes { ResourceTypeGuid = resourceTypeGuid },
				(reader, attributes) =>
				{
					attributes.ResourceTypeName = reader.IsDBNull(0) ? null : reader.GetString(0);
					attributes.IsPartitioned = !reader.IsDBNull(1) && reader.GetBoolean(1);
					attributes.PresentationType = reader.IsDBNull(2) ? ResourcePresentationType.PerResource : (ResourcePresentationType)reader.GetInt32(2);
				},
				"@guid", resourceTypeGuid);
		}

		public void Save()
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
				"update ResourceTypeAttribute set ResourceTypeName = @name, IsPartitioned = @partitioned, PresentationType = @presentation where ResourceTypeGuid = @guid" + Environment.NewLine +
				"if @@rowcount = 0 insert into ResourceTypeAttribute (ResourceTypeGuid, ResourceTypeName, IsPartitioned, PresentationType) values (@guid, @name, @partitioned, @presentation)",
				"@guid", ResourceTypeGuid, "@name", (object)ResourceTypeName ?? DBNull.Value, "@partitioned", IsPartitioned, "@presentation", (int)PresentationType);
			ResourceTypeAttributesCache.Clear();
		}

		public void Delete()
		{
			DatabaseAbilities.ExecuteNonQuery(CommandType.Text, "delete from ResourceTypeAttribute where ResourceTypeGuid = @guid", "@guid", ResourceTypeGuid);
			ResourceTypeAttributesCache.Clear();
		}
	}
}
