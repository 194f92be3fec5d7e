/*
 * Event message saying that an endpoint registration was deleted, with the resource GUID in a
 * "guid" attribute of the plain XML form. Only the plain form is overridden, so the request form
 * carries just the type.
 */
using System.Xml;
using System.Xml.Serialization;

namespace Brareza.TaskManagement.Common.ClientTask.Tickle
{
	internal class EndpointRegistrationDeletedMessage : BaseMessage
	{
		internal EndpointRegistrationDeletedMessage() : base (MessageType.EndpointRegistrationDeletedEvent)
		{
		}

		internal BrarezaResourceGuid ResourceGuid
		{ get; set; }

		internal override void OnFromXml(XmlTextReader xmlRdr)
		{
			base.OnFromXml(xmlRdr);
			ResourceGuid = new BrarezaResourceGuid(xmlRdr.GetAttribute("guid"));
		}

		internal override void OnToXml(XmlTextWriter xmlWr)
		{
			base.OnToXml(xmlWr);
			xmlWr.WriteAttributeString("guid", ResourceGuid.ToString());
		}
	}
}
