using System;
using System.Globalization;
using System.Xml;

namespace Brareza.NS.ClientMessaging
{
	/// <summary>
	/// A message an agent posts to the server: &lt;message&gt; with from (the sending resource),
	/// dateCreated and dateSent (agent clock) and the body the receiving item handles.
	/// </summary>
	public class ClientMessage
	{
		private readonly Guid m_resourceGuid;
		private readonly DateTime m_actualCreatedDate;
		private readonly XmlNode m_body;

		/// <summary>
		/// Reads the message xml; throws ClientMessageFormatException when it is not a message,
		/// UnresolvableResourceException when the sender is no resource guid.
		/// </summary>
		public ClientMessage(string xml)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.LoadXml(xml);
			}
			catch (XmlException ex)
			{
				throw new ClientMessageFormatException("The client message is not well-formed xml.", ex);
			}
			XmlElement message = doc.DocumentElement;
			if (message == null || message.Name != ClientMessageConstants.Message)
				throw new ClientMessageFormatException("The client message has no '" + ClientMessageConstants.Message + "' element.");

			XmlNode from = message.SelectSingleNode(ClientMessageConstants.From);
			if (from == null || !Guid.TryParse(from.InnerText.Trim(), out m_resourceGuid))
				throw new UnresolvableResourceException("The sender of the client message is not a resource guid.");

			m_body = message.SelectSingleNode(ClientMessageConstants.Body);
			if (m_body == null)
				throw new ClientMessageFormatException("The client message has no '" + ClientMessageConstants.Body + "' element.");

			// The agent's dates are moved onto the server clock by the time the message took from
			// being sent until now.
			DateTime now = DateTime.Now;
			DateTime created = ReadDate(message, ClientMessageConstants.DateCreated, now);
			DateTime sent = ReadDate(message, ClientMessageConstants.DateSent, created);
			m_actualCreatedDate = created + (now - sent);
		}

		private static DateTime ReadDate(XmlElement message, string name, DateTime defaultValue)
		{
			XmlNode node = message.SelectSingleNode(name);
			DateTime value;
			if (node != null && DateTime.TryParse(node.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out value))
				return value;
			return defaultValue;
		}

		/// <summary>
		/// The resource that sent the message.
		/// </summary>
		public Guid ResourceGuid
		{
			get { return m_resourceGuid; }
		}

		/// <summary>
		/// When the message was created, on the server's clock.
		/// </summary>
		public DateTime ActualCreatedDate
		{
			get { return m_actualCreatedDate; }
		}

		public XmlNode Body
		{
			get { return m_body; }
		}
	}
}
