/*
 * Event message that carries one flag, the legacy agent communication mode. The flag goes in a
 * "value" attribute of the plain XML form, is written with the invariant culture, and is read back
 * with bool.Parse.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

namespace Brareza.TaskManagement.Common.ClientTask.Tickle
{
	internal class LacmMessage : BaseMessage
	{
		internal LacmMessage() : base (MessageType.LacmChangedEvent)
		{
		}

		internal bool LegacyAgentCommunicationMode
		{ get; set; }

		internal override void OnFromXml(XmlTextReader xmlRdr)
		{
			base.OnFromXml(xmlRdr);
			LegacyAgentCommunicationMode = bool.Parse(xmlRdr.GetAttribute("value"));
		}

		internal override void OnToXml(XmlTextWriter xmlWr)
		{
			base.OnToXml(xmlWr);
			xmlWr.WriteAttributeString("value",
				LegacyAgentCommunicationMode.ToString(CultureInfo.InvariantCulture));
		}

		internal override string ToString(char type)
		{
			switch (type)
			{
				// For 'L' the flag shows as ON or OFF after the type name and a colon. Other
				// characters fall back to the type name alone.
				case 'L': return MessageType + ":" + (LegacyAgentCommunicationMode ? "ON" : "OFF");

				default: return base.ToString(type);
			}
		}
	}
}
