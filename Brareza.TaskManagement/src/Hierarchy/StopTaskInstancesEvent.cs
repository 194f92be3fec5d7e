using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.Common;
using Brareza.NS.Replication.Hierarchy;
using Brareza.TaskManagement.UI.XmlCallback;

namespace Brareza.TaskManagement.Hierarchy
{
	// Sent to a child server to stop the task instances there that were started from the given parent instances.
	[Guid("1781a051-fa5e-408e-adb0-27ad8258ddc4")]
	public class StopTaskInstancesEvent : HierarchyEvent
	{
		private readonly GuidCollection taskInstances = new GuidCollection();

		public GuidCollection TaskInstances
		{
			get { return taskInstances; }
		}

		protected override void OnExecute()
		{
			StopServerTaskInstances.StopTaskInstances(taskInstances);
		}

		protected override void OnToXml(XmlTextWriter writer)
		{
			base.OnToXml(writer);
			writer.WriteStartElement("taskInstances");
			foreach (Guid guid in taskInstances)
				writer.WriteElementString("taskInstance", guid.ToString());
			writer.WriteEndElement();
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			taskInstances.Clear();
			foreach (XmlNode node in itemNode.SelectNodes("taskInstances/taskInstance"))
				taskInstances.Add(new Guid(node.InnerText));
		}
	}
}
