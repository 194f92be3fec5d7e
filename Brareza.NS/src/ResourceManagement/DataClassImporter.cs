using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;

namespace Brareza.NS.ResourceManagement
{
	// Loads the data class rows of an inventory message: <dataClass guid=".." partial="true|false"> (or <inventoryClass>)
	// holding <row> elements of <column name="..">value</column>, either directly for the message's resource or inside
	// <resource guid=".."|ref=".."> elements. A column the data class lacks fails the class with
	// InvalidDataClassSchemaException, unless its schema validation is forced: then such columns are left out.
	public class DataClassImporter : IDisposable
	{
		private readonly HashSet<Guid> _forced = new HashSet<Guid>();

		// Resolves the ref names of the message's resources.
		public ResourceImporter ResourceImporter { get; set; }

		public void ForceSchemaValidation(Guid dataClassGuid)
		{
			_forced.Add(dataClassGuid);
		}

		public void LoadInventory(XmlReader reader)
		{
			LoadInventory(Guid.Empty, reader);
		}

		public void LoadInventory(Guid resourceGuid, string dataClassXml)
		{
			using (var reader = new XmlTextReader(new System.IO.StringReader(dataClassXml)))
			{
				reader.XmlResolver = null;
				reader.MoveToContent();
				LoadInventory(resourceGuid, reader);
			}
		}

		// Loads the data class element the reader is positioned on; rows outside resource elements belong to resourceGuid.
		public void LoadInventory(Guid resourceGuid, XmlReader reader)
		{
			var element = (XmlElement)new XmlDocument().ReadNode(reader);
			Guid dataClassGuid = new Guid(element.GetAttribute("guid"));
			DataClass dataClass = Item.GetItem<DataClass>(dataClassGuid, ItemLoadFlags.IgnoreSecurity);
			using (var rows = new DataClassRowCollection(dataClass))
			{
				bool partial = element.GetAttribute("partial") == "true";
				if (resourceGuid != Guid.Empty)
					AddRows(rows, dataClass, resourceGuid, partial, element);
				foreach (XmlElement resource in element.SelectNodes("resource"))
				{
					string reference = resource.GetAttribute("ref");
					Guid guid = reference.Length > 0 && ResourceImporter != null ? ResourceImporter.GetResourceGuid(reference) : new Guid(resource.GetAttribute("guid"));
					AddRows(rows, dataClass, guid, partial, resource);
				}
				rows.CommitData(null);
			}
		}

		private void AddRows(DataClassRowCollection rows, DataClass dataClass, Guid resourceGuid, bool partial, XmlElement parent)
		{
			rows.AddResource(resourceGuid, partial);
			foreach (XmlElement row in parent.SelectNodes("row"))
			{
				foreach (XmlElement column in row.SelectNodes("column"))
				{
					string name = column.GetAttribute("name");
					if (dataClass.Attributes.GetAttribute(name) == null)
					{
						if (!_forced.Contains(dataClass.Guid))
							throw new InvalidDataClassSchemaException(dataClass.Guid, "The data class " + dataClass.Guid.ToString("B") + " has no column '" + name + "'.");
						EventLog.ReportWarning("Inventory column '" + name + "' is not in the data class " + dataClass.Guid.ToString("B") + "; left out.");
						continue;
					}
					rows.SetColumn(name, column.InnerText);
				}
				rows.AddRow();
			}
		}

		public void Dispose()
		{
			_forced.Clear();
		}
	}
}
