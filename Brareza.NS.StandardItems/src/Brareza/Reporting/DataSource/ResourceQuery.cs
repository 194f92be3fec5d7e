using System;
using System.Collections.Generic;
using System.Xml;

namespace Brareza.Reporting.DataSource
{
	// A query over resources: its SQL and the result columns that carry resource guids (the scoping fields).
	// Kept as <resourceQuery><sql>..</sql><scopingField columnName=".." alias=".."/>..</resourceQuery>.
	[Serializable]
	public class ResourceQuery
	{
		private const int TestRowCount = 10;

		private readonly List<ResourceQueryField> m_scopingFields = new List<ResourceQueryField>();
		private string m_sql = string.Empty;

		public string Sql
		{
			get { return m_sql; }
			set { m_sql = value ?? string.Empty; }
		}

		// In test mode the query returns its first rows only.
		public bool TestMode { get; set; }

		public List<ResourceQueryField> ScopingFields
		{
			get { return m_scopingFields; }
		}

		public string ToSqlString()
		{
			return TestMode ? "select top " + TestRowCount + " * from (" + m_sql + ") as TestQuery" : m_sql;
		}

		public void ToXml(XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("resourceQuery");
			xmlBuilder.WriteStartElement("sql");
			xmlBuilder.WriteCData(m_sql);
			xmlBuilder.WriteEndElement();
			foreach (ResourceQueryField field in m_scopingFields)
			{
				xmlBuilder.WriteStartElement("scopingField");
				xmlBuilder.WriteAttributeString("columnName", field.ColumnName ?? string.Empty);
				if (!string.IsNullOrEmpty(field.Alias))
					xmlBuilder.WriteAttributeString("alias", field.Alias);
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();
		}

		public void FromXml(XmlNode node)
		{
			XmlNode sql = node.SelectSingleNode("sql");
			m_sql = sql == null ? string.Empty : sql.InnerText;
			m_scopingFields.Clear();
			foreach (XmlElement field in node.SelectNodes("scopingField"))
				m_scopingFields.Add(new ResourceQueryField { ColumnName = field.GetAttribute("columnName"), Alias = field.GetAttribute("alias") });
		}
	}

	[Serializable]
	public class ResourceQueryField
	{
		public string ColumnName { get; set; }

		public string Alias { get; set; }
	}
}
