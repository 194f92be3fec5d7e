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
			try
			{
				DataSet data = new DataSet();
				m_query.TestMode = TestMode;
				using (DatabaseContext context = DatabaseContext.GetContext())
				{
					SqlDataAdapter adapter = new SqlDataAdapter((SqlCommand)context.CreateCommand(m_query.ToSqlString()));
					if (schemaOnly)
						adapter.FillSchema(data, SchemaType.Source);
					else
						adapter.Fill(data);
				}
				m_data = data;
				m_hasData = !schemaOnly && data.Tables.Count > 0 && data.Tables[0].Rows.Count > 0;
			}
			catch (Exception e)
			{
				if (schemaOnly)
					throw new DataSourceSchemaException("Failed to retrieve schema information of the resource query.", e);
				throw new DataSourceRunException("An error occurred attempting to run the resource query.", e);
			}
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
