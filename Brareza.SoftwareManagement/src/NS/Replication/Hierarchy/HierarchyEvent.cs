using System;
using System.Xml;
using Brareza.NS.DataAccessLayer;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;

namespace Brareza.NS.Replication.Hierarchy
{
	// An item sent to other servers of the hierarchy to act there: it runs when imported (ExecuteOnImport) and deletes itself after running (DeleteOnCompletion).
	public abstract class HierarchyEvent : Item
	{
		public bool ExecuteOnImport { get; set; }
		public bool DeleteOnCompletion { get; set; }

		protected abstract void OnExecute();

		public void Execute()
		{
			OnExecute();
			if (DeleteOnCompletion)
				Delete();
		}

		// Sends the event to the server of the node with the next hierarchy replication; immediate asks for it to go first.
		public static void Raise(HierarchyEvent hierarchyEvent, HierarchyNodeItem node, bool immediate)
		{
			QueueForReplication(hierarchyEvent.Guid, node.ServerGuid, immediate);
		}

		// Puts an item on the queue of items hierarchy replication sends to the server.
		protected internal static void QueueForReplication(Guid itemGuid, Guid serverGuid, bool immediate)
		{
			DatabaseAbilities.ExecuteNonQuery(
				"insert into HierarchyReplicationQueue ([ItemGuid], [DestinationServerGuid], [Immediate], [CreatedDate]) values (@item, @server, @immediate, getutcdate())",
				"@item", itemGuid, "@server", serverGuid, "@immediate", immediate);
		}

		protected override void OnImport(XmlNode itemNode)
		{
			base.OnImport(itemNode);
			if (ExecuteOnImport)
				Execute();
		}

		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);
			writer.WriteElementString("executeOnImport", ExecuteOnImport.ToString());
			writer.WriteElementString("deleteOnCompletion", DeleteOnCompletion.ToString());
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			ExecuteOnImport = bool.Parse(XmlUtils.GetXmlNodeText(itemNode, "executeOnImport", bool.FalseString));
			DeleteOnCompletion = bool.Parse(XmlUtils.GetXmlNodeText(itemNode, "deleteOnCompletion", bool.FalseString));
		}
	}
}
