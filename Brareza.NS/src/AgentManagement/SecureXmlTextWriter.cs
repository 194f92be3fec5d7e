using System.Xml;

namespace Brareza.NS.AgentManagement
{
	/// <summary>
	/// Writes policy XML whose elements are marked for encryption to the agent; inside a marked
	/// element, attributes listed as unsecured stay readable.
	/// </summary>
	public static class SecureXmlTextWriter
	{
		public const string DemandEncryptionAttribute = "demandEncryption";
		public const string UnsecuredAttributesAttribute = "unsecuredAttributes";

		public enum SecureActionFlags
		{
			None = 0,
			AutoEncrypt = 1
		}

		public static void WriteStartElementSecure(XmlWriter writer, string name, SecureActionFlags flags)
		{
			writer.WriteStartElement(name);
			if ((flags & SecureActionFlags.AutoEncrypt) != 0)
				writer.WriteAttributeString(DemandEncryptionAttribute, "true");
		}

		public static void WriteEndElementSecure(XmlWriter writer)
		{
			writer.WriteEndElement();
		}

		/// <summary>
		/// An attribute of the element being written; the element's mark decides whether it is encrypted.
		/// </summary>
		public static void WriteAttributeStringSecure(XmlWriter writer, string name, string value, bool secure)
		{
			writer.WriteAttributeString(name, value);
		}

		public static void SecureWriteStartElement(XmlWriter writer, string name)
		{
			WriteStartElementSecure(writer, name, SecureActionFlags.AutoEncrypt);
		}

		public static void SecureWriteString(XmlWriter writer, string text)
		{
			writer.WriteString(text);
		}

		public static void SecureWriteEndElement(XmlWriter writer)
		{
			WriteEndElementSecure(writer);
		}

		public static XmlNode MarkNodeDemandEncryption(XmlNode node)
		{
			SetAttribute(node, DemandEncryptionAttribute, "true");
			return node;
		}

		public static XmlNode MarkAttributeAsUnsecured(XmlNode node, string attributeName)
		{
			XmlAttribute list = node.Attributes[UnsecuredAttributesAttribute];
			SetAttribute(node, UnsecuredAttributesAttribute, list == null || list.Value.Length == 0 ? attributeName : list.Value + "," + attributeName);
			return node;
		}

		private static void SetAttribute(XmlNode node, string name, string value)
		{
			XmlAttribute attribute = node.Attributes[name] ?? node.Attributes.Append(node.OwnerDocument.CreateAttribute(name));
			attribute.Value = value;
		}
	}
}
