/*
 * Message with an endpoint's trust state, a flag for whether it is a resource, and its public key,
 * all as attributes of the plain XML form. The flag is written with the invariant culture, and the
 * trust state is sent as its integer value, so both sides need the same enum numbering.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

namespace Brareza.TaskManagement.Common.ClientTask.Tickle
{
	internal class EndpointTrustInfoMessage : BaseMessage
	{
		internal EndpointTrustInfoMessage() : base (MessageType.EndpointTrustInfo)
		{
		}

		internal BrarezaResourceGuid ResourceGuid
		{ get; set; }

		internal Constants.EndpointTrustState TrustState
		{ get; set; }

		internal byte[] PublicKey
		{ get; set; }

		internal bool IsResource
		{ get; set; }
		internal override void OnFromXml(XmlTextReader xmlRdr)
		{
			base.OnFromXml(xmlRdr);
			ResourceGuid = new BrarezaResourceGuid(xmlRdr.GetAttribute("guid"));
			// bool.Parse accepts "True" or "False" in any case and throws on a missing attribute,
			// so senders must include isResource.
			IsResource = bool.Parse(xmlRdr.GetAttribute("isResource"));
			// The cast does no range check, so an unknown number gives an undefined enum value,
			// not an error.
			TrustState =
				(Constants.EndpointTrustState)int.Parse(xmlRdr.GetAttribute("trustState"));
			string keyString = xmlRdr.GetAttribute("publicKey");
			// A missing or empty key becomes null, which matches the empty string OnToXml writes
			// for a null key. Any other text must be valid Base64, or FromBase64String throws.
			PublicKey = !string.IsNullOrEmpty(keyString) ?
				Convert.FromBase64String(keyString) : 
				null;
		}

		internal override void OnToXml(XmlTextWriter xmlWr)
		{
			base.OnToXml(xmlWr);
			xmlWr.WriteAttributeString("guid", ResourceGuid.ToString());
			xmlWr.WriteAttributeString("isResource",
				IsResource.ToString(CultureInfo.InvariantCulture));
			xmlWr.WriteAttributeString("trustState",
				((int)TrustState).ToString(CultureInfo.InvariantCulture));
			xmlWr.WriteAttributeString("publicKey", PublicKey != null ?
				Convert.ToBase64String(PublicKey) :
				string.Empty);
		}

		internal override string ToString(char type)
		{
			switch (type)
			{
				// For 'L' the label is the type name and trust state joined by a colon.
				case 'L': return MessageType + ":" + TrustState;

				default: return base.ToString(type);
			}
		}
	}
}
