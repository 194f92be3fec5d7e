using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;

namespace Brareza.Resource
{
	/// <summary>
	/// How a data class is edited: the edit control class, that control's own settings, and the
	/// order of the columns shown.
	/// </summary>
	[Serializable]
	public class DataClassPresentation
	{
		private Guid m_editControlClassGuid = Guid.Empty;
		[NonSerialized]
		private XmlNode m_editControlClassPresentation;
		private StringCollection m_columns = new StringCollection();
		private Dictionary<string, DataClassColumnPresentation> m_columnPresentations = new Dictionary<string, DataClassColumnPresentation>(StringComparer.OrdinalIgnoreCase);

		public Guid EditControlClassGuid
		{
			get { return m_editControlClassGuid; }
			set { m_editControlClassGuid = value; }
		}

		/// <summary>
		/// The edit control's settings node, or null when it has none.
		/// </summary>
		public XmlNode EditControlClassPresentation
		{
			get { return m_editControlClassPresentation; }
		}

		/// <summary>
		/// The names of the columns in the order they are shown.
		/// </summary>
		public StringCollection GetOrderedColumnList()
		{
			StringCollection columns = new StringCollection();
			foreach (string column in m_columns)
				columns.Add(column);
			return columns;
		}

		/// <summary>
		/// The presentation of each column, by column name.
		/// </summary>
		public Dictionary<string, DataClassColumnPresentation> DataClassPresentationColumns
		{
			get { return m_columnPresentations; }
		}

		/// <summary>
		/// The presentation of the column, or null when it has none.
		/// </summary>
		public DataClassColumnPresentation GetDataClassColumnPresentation(string columnName)
		{
			DataClassColumnPresentation presentation;
			return m_columnPresentations.TryGetValue(columnName, out presentation) ? presentation : null;
		}

		/// <summary>
		/// Reads a dataClassPresentation node; a null node leaves the presentation as it is.
		/// </summary>
		public void FromXml(XmlNode node)
		{
			if (node == null)
				return;
			XmlNode guidNode = node.SelectSingleNode("editControlClassGuid");
			if (guidNode != null)
				m_editControlClassGuid = new Guid(guidNode.InnerText);
			m_editControlClassPresentation = node.SelectSingleNode("editControlClassPresentation");
			m_columns.Clear();
			m_columnPresentations.Clear();
			foreach (XmlNode column in node.SelectNodes("columns/column[@name]"))
			{
				DataClassColumnPresentation presentation = new DataClassColumnPresentation(column);
				m_columns.Add(presentation.ColumnName);
				m_columnPresentations[presentation.ColumnName] = presentation;
			}
		}

		public void ToXml(XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("dataClassPresentation");
			xmlBuilder.WriteElementString("editControlClassGuid", m_editControlClassGuid.ToString());
			if (m_editControlClassPresentation != null)
				m_editControlClassPresentation.WriteTo(xmlBuilder);
			xmlBuilder.WriteStartElement("columns");
			foreach (string column in m_columns)
				m_columnPresentations[column].ToXml(xmlBuilder);
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteEndElement();
		}
	}
}
