using System;
using System.Data;
using Brareza.NS.DataAccessLayer;

namespace Brareza.NS.ResourceManagement
{
	/// <summary>
	/// Writes resource associations to the ResourceAssociation table: Update adds the children a parent
	/// lacks, Replace makes them the parent's only children of the type, Delete removes them.
	/// </summary>
	public class ResourceAssociationImporter
	{
		private const string InsertMissing =
			"insert into ResourceAssociation (ResourceAssociationTypeGuid, ParentResourceGuid, ChildResourceGuid) select @typeGuid, @parentGuid, @childGuid" +
			" where not exists (select 1 from ResourceAssociation where ResourceAssociationTypeGuid = @typeGuid and ParentResourceGuid = @parentGuid and ChildResourceGuid = @childGuid)";

		private const string BothResourcesExist =
			" and exists (select 1 from Item where [Guid] = @parentGuid) and exists (select 1 from Item where [Guid] = @childGuid)";

		private readonly bool _ignoreMissingResources;

		public ResourceAssociationImporter()
			: this(false)
		{
		}

		/// <summary>
		/// With ignoreMissingResources, associations to resources that do not exist are left out
		/// instead of failing.
		/// </summary>
		public ResourceAssociationImporter(bool ignoreMissingResources)
		{
			_ignoreMissingResources = ignoreMissingResources;
		}

		// Resolves the ref names an inventory message gives its resources.
		public ResourceImporter ResourceImporter { get; set; }

		// Loads the resourceAssociations element the reader is positioned on: <resourceAssociation typeGuid=".." parent=".."
		// operation="Update|Replace|Delete"> with <child> elements, parent and children given as guids or ref names.
		public void LoadResourceAssociations(System.Xml.XmlReader reader)
		{
			var element = (System.Xml.XmlElement)new System.Xml.XmlDocument().ReadNode(reader);
			var associations = new ResourceAssociationDataCollection();
			foreach (System.Xml.XmlElement node in element.SelectNodes("resourceAssociation"))
			{
				string operation = node.GetAttribute("operation");
				var association = new ResourceAssociationData(new Guid(node.GetAttribute("typeGuid")), ResourceGuid(node.GetAttribute("parent")),
					operation.Length == 0 ? ResourceAssociationOperationType.Update : (ResourceAssociationOperationType)Enum.Parse(typeof(ResourceAssociationOperationType), operation, true));
				foreach (System.Xml.XmlElement child in node.SelectNodes("child"))
					association.ChildResourceGuids.Add(ResourceGuid(child.InnerText));
				associations.Add(association);
			}
			LoadResourceAssociations(associations);
		}

		private Guid ResourceGuid(string reference)
		{
			return ResourceImporter != null ? ResourceImporter.GetResourceGuid(reference) : new Guid(reference);
		}

		public void LoadResourceAssociations(ResourceAssociationDataCollection associations)
		{
			foreach (ResourceAssociationData association in associations)
			{
				switch (association.OperationType)
				{
					case ResourceAssociationOperationType.Replace:
						DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
							"delete ResourceAssociation where ResourceAssociationTypeGuid = @typeGuid and ParentResourceGuid = @parentGuid",
							"@typeGuid", association.ResourceAssociationTypeGuid, "@parentGuid", association.ParentResourceGuid);
						Insert(association);
						break;
					case ResourceAssociationOperationType.Update:
						Insert(association);
						break;
					case ResourceAssociationOperationType.Delete:
						foreach (Guid child in association.ChildResourceGuids)
							DatabaseAbilities.ExecuteNonQuery(CommandType.Text,
								"delete ResourceAssociation where ResourceAssociationTypeGuid = @typeGuid and ParentResourceGuid = @parentGuid and ChildResourceGuid = @childGuid",
								"@typeGuid", association.ResourceAssociationTypeGuid, "@parentGuid", association.ParentResourceGuid, "@childGuid", child);
						break;
				}
			}
		}

		private void Insert(ResourceAssociationData association)
		{
			string sql = _ignoreMissingResources ? InsertMissing + BothResourcesExist : InsertMissing;
			foreach (Guid child in association.ChildResourceGuids)
				DatabaseAbilities.ExecuteNonQuery(CommandType.Text, sql,
					"@typeGuid", association.ResourceAssociationTypeGuid, "@parentGuid", association.ParentResourceGuid, "@childGuid", child);
		}
	}
}
