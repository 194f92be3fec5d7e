using System;
using System.Runtime.InteropServices;
using System.Xml;

namespace Brareza.NS.ResourceManagement
{
	// Sent when one resource (From) has been merged into another (To); ResourceGuid is the one kept.
	[Serializable]
	[Guid("C6F96BC0-1E69-4EEE-A878-E47F0CB73CA0")]
	public class ResourceMergedMessage : ResourceManagementMessage
	{
		public Guid FromResourceGuid { get; set; }

		public Guid ToResourceGuid
		{
			get { return ResourceGuid; }
			set { ResourceGuid = value; }
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("fromResourceGuid", FromResourceGuid.ToString());
		}

		protected override void OnFromXml(XmlElement msgNode)
		{
			base.OnFromXml(msgNode);
			FromResourceGuid = ReadGuid(msgNode, "fromResourceGuid");
		}
	}
}
