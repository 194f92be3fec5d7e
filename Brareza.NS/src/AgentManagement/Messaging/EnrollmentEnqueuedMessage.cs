using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS;
using Brareza.NS.Messaging;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;

namespace Brareza.NS.AgentManagement.Messaging
{
    /// <summary>
    /// Enrollment Enqueued Message contains Token for an enrollment that has been queued
    /// </summary>
    [Guid("657BF1D5-A64F-4b83-BB1C-A4D6185A09F5")]
	public sealed class EnrollmentEnqueuedMessage : NSMessage
	{
		/// <summary>
		/// Stays Guid.Empty when the default constructor is used, until OnFromXml fills it from the
		/// "queueToken" element.
		/// </summary>
		private Guid m_queueToken = Guid.Empty;

		/// <summary>
		/// Default constructor
		/// </summary>
		public EnrollmentEnqueuedMessage() 
		{
			// Use default Normal priority for messges
			Priority = NSMessagePriority.Normal;
		}

		/// <summary>
		/// Constructor that takes Guid Token as input
		/// </summary>
		/// <param name="queueToken">The token of the queued enrollment.</param>
		public EnrollmentEnqueuedMessage(Guid queueToken)
		{
			// Use default Normal priority for messges
			Priority = NSMessagePriority.Normal;

			// Set Guid Token
			m_queueToken = queueToken;
		}

		/// <summary>
		/// Public Getter for Guid Token
		/// </summary>
		public Guid QueueToken 
		{
			// Read-only after construction; the only other place the token changes is OnFromXml.
			get
			{
				// Uses the same "queueToken" element name as EnrollmentDeclinedMessage, so both
				// types carry the token in the same XML element.
				return m_queueToken;
			}
		}

        /// <summary>
        /// Method creates the Xml for the message
        /// </summary>
        /// <param name="xmlBuilder">Xml builder to create the xml in</param>
		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			// Call the base class first
			base.OnToXml(xmlBuilder);

			// Write element and convert to string
			xmlBuilder.WriteElementString("queueToken", m_queueToken.ToString());
		}

        /// <summary>
        /// Method retrieves Xml from the node for the message
        /// </summary>
        /// <param name="msgNode">the xml node for the message</param>
		protected override void OnFromXml(XmlElement msgNode)
		{
			// Call the base First
			base.OnFromXml(msgNode);

			// Get and store Xml Text to Guid
			m_queueToken = XmlUtils.GetXmlNodeGuid(msgNode, "queueToken");
		}
	}
}
