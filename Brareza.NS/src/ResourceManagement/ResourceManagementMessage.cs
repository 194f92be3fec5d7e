using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.Messaging;

namespace Brareza.NS.ResourceManagement
{
	// Base of the messages about one resource: its Guid and resource type.
	[Serializable]
	[Guid("0C2B7E51-3F64-4D2A-9E81-5B7D2A6C4F10")]
	public class ResourceManagementMessage : NSMessage
	{
		public Guid ResourceGuid { get; set; }

		public Guid ResourceTypeGuid { get; set; }

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("resourceGuid", ResourceGuid.ToString());
			xmlBuilder.WriteElementString("resourceTypeGuid", ResourceTypeGuid.ToString());
		}

		protected override void OnFromXml(XmlElement msgNode)
		{
			base.OnFromXml(msgNode);
			ResourceGuid = ReadGuid(msgNode, "resourceGuid");
			ResourceTypeGuid = ReadGuid(msgNode, "resourceTypeGuid");
		}

		internal static Guid ReadGuid(XmlNode node, string name)
		{
			XmlNode child = node.SelectSingleNode(name);
			Guid value;
			return child != null && Guid.TryParse(child.InnerText, out value) ? value : Guid.Empty;
		}
	}
}
