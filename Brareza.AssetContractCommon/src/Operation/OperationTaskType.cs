using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.TaskManagement;
using Brareza.TaskManagement.TaskTypes;

namespace Brareza.AssetContractCommon.Operation
{
	/// <summary>
	/// Task type (link to task) that creates OperationTasks for one operation.
	/// </summary>
	[Guid("82f7083a-5d16-4ab1-9632-c07c8b421879")]
	public class OperationTaskType : BaseServerTaskType
	{
		private Guid m_operationGuid;

		public Guid OperationGuid
		{
			get { return m_operationGuid; }
			set { m_operationGuid = value; }
		}

		public override BaseTask OnCreateNew()
		{
			return new OperationTask(this.Guid);
		}

		public override string LargeIconUrl
		{
			get { return "/Brareza/Images/icn20Tasks.gif"; }
		}

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			xmlBuilder.WriteStartElement("operation");
			xmlBuilder.WriteAttributeString("Guid", OperationGuid.ToString());
			xmlBuilder.WriteEndElement();
		}

		protected override void OnFromXml(XmlNode itemNode)
		{
			base.OnFromXml(itemNode);
			OperationGuid = new Guid(itemNode.SelectSingleNode("operation").Attributes["Guid"].Value);
		}
	}
}
