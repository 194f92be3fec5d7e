using System;
using System.Collections.Generic;
using System.Xml;
using Brareza.Diagnostics.Utility;

namespace Brareza.NS.StandardItems.Backup
{
	/// <summary>
	/// A backup provider as the list of providers or a backup group shows it: its guid, its name and the
	/// pieces of content it backs up (or a group holds), each with its guid and name.
	/// </summary>
	internal class ProviderDataDescription
	{
		private readonly List<KeyValuePair<Guid, string>> _content = new List<KeyValuePair<Guid, string>>();

		public Guid ProviderGuid { get; set; }

		public string Name { get; set; }

		public List<KeyValuePair<Guid, string>> Content
		{
			get { return _content; }
		}

		public void ToXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("provider");
			writer.WriteAttributeString("guid", ProviderGuid.ToString());
			writer.WriteAttributeString("name", Name);
			foreach (KeyValuePair<Guid, string> content in _content)
			{
				writer.WriteStartElement("content");
				writer.WriteAttributeString("guid", content.Key.ToString());
				writer.WriteAttributeString("name", content.Value);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		public static ProviderDataDescription FromXml(XmlNode node)
		{
			var result = new ProviderDataDescription
			{
				ProviderGuid = XmlHelper.GetAttrGuid(node, "guid"),
				Name = XmlHelper.GetAttr(node, "name", string.Empty)
			};
			foreach (XmlNode content in node.SelectNodes("content"))
				result._content.Add(new KeyValuePair<Guid, string>(XmlHelper.GetAttrGuid(content, "guid"), XmlHelper.GetAttr(content, "name", string.Empty)));
			return result;
		}
	}
}
