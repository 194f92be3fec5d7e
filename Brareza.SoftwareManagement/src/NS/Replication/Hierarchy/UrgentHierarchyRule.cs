using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS.Utilities;

namespace Brareza.NS.Replication.Hierarchy
{
	// Replicates its items to the servers in its direction at once, without waiting for the scheduled replication; on import the receiving server passes it on while hops remain (MaximumHops -1: no limit).
	[Guid("2fef1764-33cb-4894-a2b7-611dcbdc59d5")]
	public class UrgentHierarchyRule : HierarchyEvent
	{
		private readonly GuidCollection guids = new GuidCollection();

		public HierarchyRuleType Type { get; set; }
		public ReplicationMode Mode { get; set; }
		public HierarchyReplicationDirection Direction { get; set; }
		public GuidCollection Guids { get { return guids; } }
		public int MaximumHops { get; set; }

		protected override void OnExecute()
		{
			if (MaximumHops == 0)
				return;
			HierarchyNodeRelationship toward = Direction == HierarchyReplicationDirection.Inbound ? HierarchyNodeRelationship.Inbound : HierarchyNodeRelationship.Outbound;
			if (MaximumHops > 0)
			{
				MaximumHops--;
				Save();
			}
			foreach (HierarchyNodeItem node in NodeManager.GetNodes())
			{
				if (node.Relationship != toward)
					continue;
				foreach (Guid itemGuid in guids)
					QueueForReplication(itemGuid, node.ServerGuid, true);
				if (MaximumHops != 0)
					QueueForReplication(Guid, node.ServerGuid, true);
			}
		}

		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);
			writer.WriteElementString("type", Type.ToString());
			writer.WriteElementString("mode", Mode.ToString());
			writer.WriteElementString("direction", Direction.ToString());
			writer.WriteElementString("maximumHops", MaximumHops.ToString());
			writer.WriteStartElement("guids");
			foreach (Guid guid in guids)
				writer.WriteElementString("guid", guid.ToString());
			writer.WriteEndElement();
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			Type = (HierarchyRuleType)Enum.Parse(typeof(HierarchyRuleType), XmlUtils.GetXmlNodeText(itemNode, "type", Type.ToString()), true);
			Mode = (ReplicationMode)Enum.Parse(typeof(ReplicationMode), XmlUtils.GetXmlNodeText(itemNode, "mode", Mode.ToString()), true);
			Direction = (HierarchyReplicationDirection)Enum.Parse(typeof(HierarchyReplicationDirection), XmlUtils.GetXmlNodeText(itemNode, "direction", Direction.ToString()), true);
			MaximumHops = int.Parse(XmlUtils.GetXmlNodeText(itemNode, "maximumHops", "0"));
			guids.Clear();
			foreach (XmlNode node in itemNode.SelectNodes("guids/guid"))
				guids.Add(new Guid(node.InnerText));
		}
	}
}
