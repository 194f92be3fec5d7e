using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Xml;

using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
	/// <summary>
	/// How one column of a data class is shown and edited: its display name, description, input
	/// mask, whether it holds a URL or a generated value, and which list offers its values.
	/// </summary>
	[Serializable]
	public class DataClassColumnPresentation
	{
		public enum DisplayList
		{
			None,
			prompt,
			UsePresetValues,
			UseSqlQuery,
			Ranged,
			Enumerated
		}

		private string m_columnName;
		private string m_displayName;
		private string m_description;
		private string m_dataMask;
		private bool m_isUrl;
		private bool m_autoGenerate;
		private DisplayList m_displayListType = DisplayList.None;
		private string m_dlgPickerUrl;
		private NameValueCollection m_listItems = new NameValueCollection();
		private string m_rangeMin, m_rangeMax, m_rangeStep;

		/// <summary>
		/// Reads a column element: its name attribute and optional displayName, description,
		/// dataMask, isUrl, autoGenerate and displayList attributes.
		/// </summary>
		public DataClassColumnPresentation(XmlNode columnNode)
		{
			m_columnName = columnNode.Attributes["name"].Value;
			m_displayName = Attribute(columnNode, "displayName");
			m_description = Attribute(columnNode, "description");
			m_dataMask = Attribute(columnNode, "dataMask") ?? string.Empty;
			m_isUrl = Attribute(columnNode, "isUrl") != null && Boolean.Parse(Attribute(columnNode, "isUrl"));
			m_autoGenerate = Attribute(columnNode, "autoGenerate") != null && Boolean.Parse(Attribute(columnNode, "autoGenerate"));
			if (Attribute(columnNode, "displayList") != null)
				m_displayListType = (DisplayList)Enum.Parse(typeof(DisplayList), Attribute(columnNode, "displayList"), true);
			m_dlgPickerUrl = Attribute(columnNode, "dlgPickerURL");

			// Enumerated lists name their items; a ranged list gives min, max and step.
			foreach (XmlNode item in columnNode.SelectNodes("item[@value]"))
				m_listItems.Add(Attribute(item, "name") ?? item.Attributes["value"].Value, item.Attributes["value"].Value);
			m_rangeMin = Attribute(columnNode, "min");
			m_rangeMax = Attribute(columnNode, "max");
			m_rangeStep = Attribute(columnNode, "step");
			if (m_displayListType == DisplayList.Ranged && m_rangeMin != null && m_rangeMax != null)
			{
				int step = m_rangeStep != null ? Int32.Parse(m_rangeStep) : 1;
				for (int value = Int32.Parse(m_rangeMin); value <= Int32.Parse(m_rangeMax); value += Math.Max(step, 1))
					m_listItems.Add(value.ToString(), value.ToString());
			}
		}

		private static string Attribute(XmlNode node, string name)
		{
			XmlAttribute attribute = node.Attributes[name];
			return attribute != null ? attribute.Value : null;
		}

		public string ColumnName
		{
			get { return m_columnName; }
		}

		/// <summary>
		/// The display name, or the column name when none is set.
		/// </summary>
		public string LocalisedDisplayName
		{
			get { return string.IsNullOrEmpty(m_displayName) ? m_columnName : m_displayName; }
		}

		public string Description
		{
			get { return m_description; }
		}

		public string DataMask
		{
			get { return m_dataMask; }
		}

		public bool IsUrl
		{
			get { return m_isUrl; }
		}

		public bool AutoGenerate
		{
			get { return m_autoGenerate; }
		}

		public DisplayList DisplayListType
		{
			get { return m_displayListType; }
		}

		/// <summary>
		/// A generated value for the column from its data mask, or, without one, from the first
		/// six letters of the resource type's name followed by six digits.
		/// </summary>
		public string GetAutoGenerateValue(Guid resourceTypeGuid)
		{
			if (!string.IsNullOrEmpty(m_dataMask))
				return ResourceUtility.GetAutoGenerateValue(m_dataMask);
			ResourceTypeItem resourceType = Item.GetItem(resourceTypeGuid) as ResourceTypeItem;
			if (resourceType == null)
				throw new Brareza.NS.Exceptions.BrireRenItemNotFoundException("Resource Type Guid :" + resourceTypeGuid + " not found in the system.");
			return ResourceUtility.GetAutoGenerateValue((resourceType.Name + "000000").Substring(0, 6) + "000000");
		}

		/// <summary>
		/// The page of the dialog that picks the column's value, or null.
		/// </summary>
		public string DlgPickerURL
		{
			get { return m_dlgPickerUrl; }
		}

		/// <summary>
		/// The names and values an enumerated or ranged column offers.
		/// </summary>
		public NameValueCollection GetDisplayList()
		{
			return new NameValueCollection(m_listItems);
		}

		/// <summary>
		/// Values the column already holds that start with the text typed so far, for a prompt
		/// list.
		/// </summary>
		public static ArrayList getPromptListItems(Guid dataClassGuid, string columnName, string prefix)
		{
			ArrayList items = new ArrayList();
			string tableName = ResourceDataClass.GetDataClassTableName(dataClassGuid);
			if (tableName == null)
				return items;

			using (DatabaseContext dbContext = DatabaseContext.GetContext())
			{
				SqlCommand cmd = (SqlCommand)dbContext.CreateCommand(
					"select distinct top 20 [" + columnName.Replace("]", "]]") + "] from [" + tableName + "] where [" + columnName.Replace("]", "]]") + "] like @prefix order by 1");
				cmd.Parameters.AddWithValue("@prefix", (prefix ?? string.Empty).Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]") + "%");
				using (SqlDataReader reader = cmd.ExecuteReader())
				{
					while (reader.Read())
						items.Add(Convert.ToString(reader.GetValue(0)));
				}
			}
			return items;
		}

		internal void ToXml(XmlTextWriter xmlBuilder)
		{
			xmlBuilder.WriteStartElement("column");
			xmlBuilder.WriteAttributeString("name", m_columnName);
			if (m_displayName != null) xmlBuilder.WriteAttributeString("displayName", m_displayName);
			if (m_description != null) xmlBuilder.WriteAttributeString("description", m_description);
			if (m_dataMask.Length > 0) xmlBuilder.WriteAttributeString("dataMask", m_dataMask);
			if (m_isUrl) xmlBuilder.WriteAttributeString("isUrl", "true");
			if (m_autoGenerate) xmlBuilder.WriteAttributeString("autoGenerate", "true");
			if (m_displayListType != DisplayList.None) xmlBuilder.WriteAttributeString("displayList", m_displayListType.ToString());
			if (m_dlgPickerUrl != null) xmlBuilder.WriteAttributeString("dlgPickerURL", m_dlgPickerUrl);
			if (m_rangeMin != null) xmlBuilder.WriteAttributeString("min", m_rangeMin);
			if (m_rangeMax != null) xmlBuilder.WriteAttributeString("max", m_rangeMax);
			if (m_rangeStep != null) xmlBuilder.WriteAttributeString("step", m_rangeStep);
			if (m_displayListType != DisplayList.Ranged)
			{
				foreach (string name in m_listItems)
				{
					xmlBuilder.WriteStartElement("item");
					xmlBuilder.WriteAttributeString("name", name);
					xmlBuilder.WriteAttributeString("value", m_listItems[name]);
					xmlBuilder.WriteEndElement();
				}
			}
			xmlBuilder.WriteEndElement();
		}
	}
}
