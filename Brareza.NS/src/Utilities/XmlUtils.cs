using System;
using System.IO;
using System.Xml;

namespace Brareza.NS.Utilities
{
	public static class XmlUtils
	{
		/// <summary>
		/// The text of the node the XPath selects under the given node; the default when there is none.
		/// </summary>
		public static string GetXmlNodeText(this XmlNode node, string xpath, string defaultValue)
		{
			XmlNode found = node == null ? null : node.SelectSingleNode(xpath);
			return found == null ? defaultValue : found.InnerText;
		}

		public static string GetXmlNodeText(XmlNode node, string xpath)
		{
			return GetXmlNodeText(node, xpath, string.Empty);
		}

		public static Guid GetXmlNodeGuid(XmlNode node, string xpath, Guid defaultValue)
		{
			string text = GetXmlNodeText(node, xpath, null);
			Guid guid;
			return text != null && Guid.TryParse(text.Trim(), out guid) ? guid : defaultValue;
		}

		public static Guid GetXmlNodeGuid(XmlNode node, string xpath)
		{
			return GetXmlNodeGuid(node, xpath, Guid.Empty);
		}

		public static string GetNodeOuterXml(XmlNode node, string xpath, string defaultValue)
		{
			XmlNode found = node == null ? null : node.SelectSingleNode(xpath);
			return found == null ? defaultValue : found.OuterXml;
		}

		/// <summary>
		/// Replaces the content of each element with a source="file" attribute by the text of that file
		/// (relative to baseFolder), as CDATA when asCData is set, and drops the attribute.
		/// </summary>
		public static void TransformSourceNodes(XmlDocument doc, string baseFolder, bool asCData)
		{
			foreach (XmlElement element in doc.SelectNodes("//*[@source]"))
			{
				string path = Path.Combine(baseFolder ?? string.Empty, element.GetAttribute("source"));
				string text = File.ReadAllText(path);
				element.RemoveAttribute("source");
				element.InnerXml = string.Empty;
				element.AppendChild(asCData ? (XmlNode)doc.CreateCDataSection(text) : doc.CreateTextNode(text));
			}
		}
	}
}
