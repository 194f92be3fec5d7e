/*
 * Message whose only payload is a resource GUID. The GUID is added as a "guid" attribute only in
 * the request XML form, and the plain form carries just the type that the caller passed to the
 * constructor.
 */
using System.Xml;

namespace Brareza.TaskManagement.Common.ClientTask.Tickle
{
	internal class SimpleMessage : BaseMessage
	{
		internal SimpleMessage(MessageType msgType) : base(msgType)
		{
		}

		internal BrarezaResourceGuid ResourceGuid
		{ get; set; }

		internal override void OnFromRequestXml(XmlTextReader xmlRdr)
		{
			base.OnFromRequestXml(xmlRdr);
			ResourceGuid = new BrarezaResourceGuid(xmlRdr.GetAttribute("guid"));
		}

		internal override void OnToRequestXml(XmlTextWriter xmlWr)
		{
			base.OnToRequestXml(xmlWr);
			xmlWr.WriteAttributeString("guid", ResourceGuid.ToString());
		}
	}
}
