using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;

using Brareza.DataSource.Exceptions;
using Brareza.NS.ContextManagement;
using Brareza.Parameters;

namespace Brareza.Reporting.DataSource
{
	/// <summary>
	/// A data source given as SQL text, in which %Name% stands for the value of parameter Name.
	/// </summary>
	[Serializable]
	[Guid("B29BA3F7-CC80-4988-A341-D8471B05EA1D")]
	public class RawSqlDataSource : DataSource
	{
		private string m_query = string.Empty;

		public string Query
		{
			get { return m_query; }
			set { m_query = value ?? string.Empty; }
		}

		/// <summary>
		/// The SQL text with every %Name% replaced by the parameter's current value as a SQL
		/// literal (text quoted, quotes doubled; null as NULL).
		/// </summary>
		public string ResolvedQuery
		{
			get
			{
				string sql = m_query;
				foreach (Parameter parameter in Parameters)
				{
					string token = "%" + parameter.Name + "%";
					if (sql.IndexOf(token, StringComparison.OrdinalIgnoreCase) < 0)
						continue;
					sql = ReplaceToken(sql, token, Literal(GetCurrentParameterValue(parameter.Name)));
				}
				return sql;
			}
		}

		private static string ReplaceToken(string text, string token, string value)
		{
			int index;
			while ((index = text.IndexOf(token, StringComparison.OrdinalIgnoreCase)) >= 0)
				text = text.Substring(0, index) + value + text.Substring(index + token.Length);
			return text;
		}

		private static string Literal(object value)
		{
			if (value == null || value == DBNull.Value)
				return "NULL";
			if (value is bool)
				return (bool)value ? "1" : "0";
			if (value is IConvertible && !(value is string) && !(value is DateTime) && !(value is char))
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			if (value is DateTime)
				value = ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
			return "'" + value.ToString().Replace("'", "''") + "'";
		}

		private void Fill(bool schemaOnly)
		{
			Fill(ResolvedQuery, schemaOnly, "SQL query");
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
			try
			{
				xmlBuilder.WriteStartElement(nodeName);
				xmlBuilder.WriteStartElement("query");
				xmlBuilder.WriteCData(m_query);
				xmlBuilder.WriteEndElement();
				xmlBuilder.WriteEndElement();
			}
			catch (Exception e)
			{
				throw new DataSourceSerializationException("Failed to write the XML of the SQL query.", e);
			}
		}

		public override void FromXml(XmlNode node)
		{
			XmlNode query = node == null ? null : node.SelectSingleNode("query");
			m_query = query == null ? string.Empty : query.InnerText;
		}
	}
}
