using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.DataSource.Exceptions;
using Brareza.NS.ContextManagement;

namespace Brareza.Reporting.DataSource
{
	// A data source whose rows come from a resource query; its scoping fields are the query's.
	[Serializable]
	[Guid("A8D23C9D-61EC-4e9e-A148-3175A2416F88")]
	public class ResourceDataSource : DataSource
	{
		private ResourceQuery m_query = new ResourceQuery();

		public ResourceQuery SourceResourceQuery
		{
			get { return m_query; }
			set { m_query = value ?? new ResourceQuery(); }
		}

		public override List<string> ScopingFields
		{
			get { return m_query.ScopingFields.ConvertAll(scoping => string.IsNullOrEmpty(scoping.Alias) ? scoping.ColumnName : scoping.Alias); }
			set { }
		}

		private void Fill(bool schemaOnly)
		{
			m_query.TestMode = TestMode;
			Fill(m_query.ToSqlString(), schemaOnly, "resource query");
		}

		public override void Run()
		{
			LastRunDateTime = DateTime.Now;
			Fill(false);
		}

		public override void RunSchema()
		{
			Fill(true);
		}

		public override void ToXml(XmlTextWriter xmlBuilder, string nodeName)
		{
			xmlBuilder.WriteStartElement(nodeName);
			m_query.ToXml(xmlBuilder);
			xmlBuilder.WriteEndElement();
		}

		public override void FromXml(XmlNode node)
		{
			XmlNode query = node == null ? null : node.SelectSingleNode("resourceQuery");
			m_query = new ResourceQuery();
			if (query != null)
				m_query.FromXml(query);
		}
	}
}
