using System;
using System.Xml;
using Brareza.NS.ItemManagement;

namespace Brareza.NS.ResourceManagement
{
	// A resource data class: the table its rows load into (columns _ResourceGuid plus one column
	// per attribute, by short name), whether a resource has one row or many, and its history
	// settings. Stored in the item's own XML.
	public class DataClass : Item
	{
		public const string KeepHistoryHEPName = "KeepHistory";

		private DataClassAttributeList m_attributes = new DataClassAttributeList();

		public DataClassAttributeList Attributes
		{
			get { return m_attributes; }
		}

		public string DataTableName { get; set; }

		// The table name as a bracketed identifier for SQL text, on the dbo schema.
		public string DataTableNameQualifiedEscaped
		{
			get { return "[dbo].[" + (DataTableName ?? string.Empty).Replace("]", "]]") + "]"; }
		}

		public string CommonDataTableNameEscaped
		{
			get { return DataTableNameQualifiedEscaped; }
		}

		public string InvariantName
		{
			get { return GetInvariantName(Guid); }
		}

		// True when a resource can have several rows in the table.
		public bool MultiRow { get; set; }

		public bool KeepHistory { get; set; }

		public int KeepHistoryDays { get; set; }

		// False keeps the history settings from being changed for all classes at once.
		public bool UpdatableHistory { get; set; }

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);

			xmlBuilder.WriteElementString("dataTableName", DataTableName ?? string.Empty);
			xmlBuilder.WriteElementString("multiRow", MultiRow.ToString());
			xmlBuilder.WriteElementString("keepHistory", KeepHistory.ToString());
			xmlBuilder.WriteElementString("keepHistoryDays", KeepHistoryDays.ToString());
			xmlBuilder.WriteElementString("updatableHistory", UpdatableHistory.ToString());
			xmlBuilder.WriteStartElement("attributes");
			foreach (DataClassAttribute attribute in m_attributes)
			{
				xmlBuilder.WriteStartElement("attribute");
				xmlBuilder.WriteAttributeString("columnName", attribute.columnName);
				xmlBuilder.WriteAttributeString("shortName", attribute.shortName);
				xmlBuilder.WriteAttributeString("sqlType", attribute.sqlType);
				xmlBuilder.WriteAttributeString("length", attribute.Length.ToString());
				xmlBuilder.WriteAttributeString("isKey", attribute.isKey.ToString());
				xmlBuilder.WriteAttributeString("isNullable", attribute.isNullable.ToString());
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);

			DataTableName = ReadText(itemNode, "dataTableName");
			MultiRow = ReadText(itemNode, "multiRow") == bool.TrueString;
			KeepHistory = ReadText(itemNode, "keepHistory") == bool.TrueString;
			int days;
			KeepHistoryDays = int.TryParse(ReadText(itemNode, "keepHistoryDays"), out days) ? days : 0;
			UpdatableHistory = ReadText(itemNode, "updatableHistory") == bool.TrueString;

			m_attributes = new DataClassAttributeList();
			foreach (XmlElement node in itemNode.SelectNodes("attributes/attribute"))
			{
				int length;
				m_attributes.Add(new DataClassAttribute
				{
					columnName = node.GetAttribute("columnName"),
					shortName = node.GetAttribute("shortName"),
					sqlType = node.GetAttribute("sqlType"),
					Length = int.TryParse(node.GetAttribute("length"), out length) ? length : 0,
					isKey = node.GetAttribute("isKey") == bool.TrueString,
					isNullable = node.GetAttribute("isNullable") == bool.TrueString
				});
			}
		}

		private static string ReadText(XmlNode itemNode, string name)
		{
			XmlNode node = itemNode.SelectSingleNode(name);
			return node == null ? null : node.InnerText;
		}
	}
}
