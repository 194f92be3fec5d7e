/*
 * Holds default column values for one data class and round-trips them through XML. ToXml writes a
 * named node with a guid attribute and defaults/default children, and FromXml reads that same
 * shape back.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// Summary description for DataClassDefaults.
	/// </summary>
	public class DataClassDefaults
	{
		public System.Guid DataClassGuid;
		public StringDictionary Defaults = new StringDictionary();

		public void ToXml(XmlTextWriter xmlBuilder, string nodeName)
		{
			// Writes nothing at all, not even the outer element, when the Guid is empty or there
			// are no defaults.
			if (Defaults == null || DataClassGuid == Guid.Empty || Defaults.Count == 0)
				return;

			xmlBuilder.WriteStartElement(nodeName);
			xmlBuilder.WriteAttributeString("guid", DataClassGuid.ToString());
			xmlBuilder.WriteStartElement("defaults");
			foreach (string colName in Defaults.Keys)
			{
				xmlBuilder.WriteStartElement("default");
				xmlBuilder.WriteAttributeString("columnName", colName);
				xmlBuilder.WriteAttributeString("value", Defaults[colName]);
				xmlBuilder.WriteEndElement();
			}
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteEndElement();
		}

		public void FromXml(XmlNode node)
		{
			// Cleared first, so a node without a guid attribute leaves the defaults empty and
			// DataClassGuid as it was.
			Defaults.Clear();
			if (node.Attributes["guid"] == null)
				return;

			DataClassGuid = new Guid(node.Attributes["guid"].Value);
			XmlNodeList defaultNodes = node.SelectNodes("defaults/default");
			foreach (XmlNode n in defaultNodes)
			{
				if (n.Attributes["columnName"] != null && n.Attributes["value"] != null)
				{
					string colName = n.Attributes["columnName"].Value;
					string value = n.Attributes["value"].Value;
					// The first entry for a column name wins and later duplicates are ignored;
					// StringDictionary compares keys case-insensitively, so Name and NAME count as
					// the same column.
					if (!Defaults.ContainsKey(colName))
						Defaults.Add(colName, value);
				}
			}
		}
	}
}
