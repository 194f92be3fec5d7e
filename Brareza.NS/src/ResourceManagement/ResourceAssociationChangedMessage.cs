using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common.Collections.Generic;

namespace Brareza.NS.ResourceManagement
{
	// Sent when associations of one type from (or, with ResourceIsParent false, to) a resource
	// were added or removed; the targets are the resources at the other end.
	[Serializable]
	[Guid("9E4F1B26-7A3C-4E58-B0D1-2C6A8F4E7B93")]
	public class ResourceAssociationChangedMessage : ResourceManagementMessage
	{
		private readonly Set<Guid> _added = new Set<Guid>();
		private readonly Set<Guid> _removed = new Set<Guid>();

		public Guid AssociationTypeGuid { get; set; }

		// True when ResourceGuid is the parent side of the associations.
		public bool ResourceIsParent { get; set; }

		public ISet<Guid> AddedAssocationTargets
		{
			get { return _added; }
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("associationTypeGuid", AssociationTypeGuid.ToString());
			xmlBuilder.WriteElementString("resourceIsParent", ResourceIsParent.ToString());
			WriteTargets(xmlBuilder, "added", _added);
			WriteTargets(xmlBuilder, "removed", _removed);
		}

		protected override void OnFromXml(XmlElement msgNode)
		{
			base.OnFromXml(msgNode);
			AssociationTypeGuid = ReadGuid(msgNode, "associationTypeGuid");
			XmlNode isParent = msgNode.SelectSingleNode("resourceIsParent");
			ResourceIsParent = isParent != null && string.Equals(isParent.InnerText, bool.TrueString, StringComparison.OrdinalIgnoreCase);
			ReadTargets(msgNode, "added", _added);
			ReadTargets(msgNode, "removed", _removed);
		}

		private static void WriteTargets(XmlTextWriter xmlBuilder, string name, Set<Guid> targets)
		{
			xmlBuilder.WriteStartElement(name);
			foreach (Guid target in targets)
				xmlBuilder.WriteElementString("guid", target.ToString());
			xmlBuilder.WriteEndElement();
		}

		private static void ReadTargets(XmlNode node, string name, Set<Guid> targets)
		{
			targets.Clear();
			foreach (XmlNode target in node.SelectNodes(name + "/guid"))
			{
				Guid value;
				if (Guid.TryParse(target.InnerText, out value))
					targets.Add(value);
			}
		}
	}
}
