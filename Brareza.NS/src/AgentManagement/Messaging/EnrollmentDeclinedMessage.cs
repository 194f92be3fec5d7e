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
    /// Enrollment Declined Message contains Token for an enrollment that has been declined
    /// </summary>
    [Guid("B6F19708-B405-4dec-9595-94C8567BF11D")]
	public sealed class EnrollmentDeclinedMessage : NSMessage
	{
		/// <summary>
		/// Stays Guid.Empty when the default constructor is used, until OnFromXml fills it from the
		/// "queueToken" element.
		/// </summary>
		private Guid m_queueToken = Guid.Empty;

		/// <summary>
		/// Default constructor
		/// </summary>
		public EnrollmentDeclinedMessage() 
		{
			// Use default Normal priority for messges
			Priority = NSMessagePriority.Normal;
        }

		/// <summary>
		/// Constructor that takes Guid Token as input
		/// </summary>
		/// <param name="queueToken">The token of the declined enrollment.</param>
		public EnrollmentDeclinedMessage(Guid queueToken)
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
				// Holds the same queue token an EnrollmentEnqueuedMessage carried, since both
				// types write it to a "queueToken" element.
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
