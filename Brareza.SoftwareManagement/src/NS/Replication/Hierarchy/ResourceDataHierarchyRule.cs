using System;
using System.Xml;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.NS.Replication.Hierarchy
{
	/// <summary>
	/// A hierarchy rule that replicates data classes of resources to other servers of the hierarchy.
	/// </summary>
	[Serializable]
	public class ResourceDataHierarchyRule : Item
	{
		private readonly GuidCollection resources = new GuidCollection();
		private readonly GuidCollection dataClasses = new GuidCollection();

		public HierarchyReplicationDirection Direction { get; set; }
		public GuidCollection Resources { get { return resources; } }
		public GuidCollection DataClasses { get { return dataClasses; } }
		public bool VerificationEnabled { get; set; }
		public int VerificationLevel { get; set; }
		public bool IsRelocation { get; set; }

		/// <summary>
		/// The resources' data replicates when the node lies in the rule's direction.
		/// </summary>
		public virtual ReplicationRuleCollection ResolveRules(HierarchyNodeItem node)
		{
			ReplicationRuleCollection rules = new ReplicationRuleCollection();
			if ((node.Relationship == HierarchyNodeRelationship.Outbound && Direction == HierarchyReplicationDirection.Outbound) ||
				(node.Relationship == HierarchyNodeRelationship.Inbound && Direction == HierarchyReplicationDirection.Inbound))
			{
				ResourceDataReplicationRule rule = new ResourceDataReplicationRule(resources, dataClasses, VerificationEnabled ? VerificationLevel : 0);
				rule.Relocate = IsRelocation;
				rules.Add(rule);
			}
			return rules;
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			Direction = (HierarchyReplicationDirection)Enum.Parse(typeof(HierarchyReplicationDirection), XmlUtils.GetXmlNodeText(itemNode, "direction", Direction.ToString()), true);
			VerificationEnabled = bool.Parse(XmlUtils.GetXmlNodeText(itemNode, "verification/@enabled", bool.FalseString));
			VerificationLevel = int.Parse(XmlUtils.GetXmlNodeText(itemNode, "verification/@level", "0"));
			IsRelocation = bool.Parse(XmlUtils.GetXmlNodeText(itemNode, "relocation", bool.FalseString));
			ReadGuids(itemNode.SelectNodes("resources/resource"), resources);
			ReadGuids(itemNode.SelectNodes("dataClasses/dataClass"), dataClasses);
		}

		private static void ReadGuids(XmlNodeList nodes, GuidCollection target)
		{
			if (nodes == null || nodes.Count == 0)
				return;
			target.Clear();
			foreach (XmlNode node in nodes)
				target.Add(new Guid(node.InnerText));
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteElementString("direction", Direction.ToString());
			xmlBuilder.WriteStartElement("verification");
			xmlBuilder.WriteAttributeString("enabled", VerificationEnabled.ToString());
			xmlBuilder.WriteAttributeString("level", VerificationLevel.ToString());
			xmlBuilder.WriteEndElement();
			xmlBuilder.WriteElementString("relocation", IsRelocation.ToString());
			WriteGuids(xmlBuilder, "resources", "resource", resources);
			WriteGuids(xmlBuilder, "dataClasses", "dataClass", dataClasses);
		}

		private static void WriteGuids(XmlTextWriter xmlBuilder, string listName, string name, GuidCollection guids)
		{
			xmlBuilder.WriteStartElement(listName);
			foreach (Guid guid in guids)
				xmlBuilder.WriteElementString(name, guid.ToString("B"));
			xmlBuilder.WriteEndElement();
		}
	}
}
