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
    /// The message for trusting an agent.
    /// </summary>
    [Guid("8C6BB81E-3522-49ca-A0BA-35DEDE49F8FA")]
    public sealed class AgentKeyTrustMessage : NSMessage
    {
        /// <summary>
        /// Stays Guid.Empty when the default constructor is used, until OnFromXml fills it from the
        /// "trustedResource" element.
        /// </summary>
        private Guid m_trustedResource = Guid.Empty;

        /// <summary>
        /// Default constructor, uses a normal priority for the message.
        /// </summary>
        public AgentKeyTrustMessage()
        {
            Priority = NSMessagePriority.Normal;
        }
        
        /// <summary>
        /// Simple constructor that takes the guid for a trusted resource.
        /// </summary>
        /// <param name="revokedResource">The identifier of the trusted resource.</param>
        public AgentKeyTrustMessage(Guid revokedResource)
        {
            Priority = NSMessagePriority.Normal;
            // The parameter is named revokedResource but holds the resource being trusted.
            m_trustedResource = revokedResource;
        }

        /// <summary>
        /// The identifier for the trusted agent.
        /// </summary>
        public Guid TrustedResource 
        {
            get
            {
                return m_trustedResource;
            }
        }

        #region Xml serialization methods
        /// <summary>
        /// Method creates the Xml for the message
        /// </summary>
        /// <param name="xmlBuilder">Xml builder to create the xml in</param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            // Let the parent class initialize its part of the message
            base.OnToXml(xmlBuilder);

            // The base class writes its part first; OnFromXml reads in the same base-then-own
            // order, so the element name here must match the one read there.
            xmlBuilder.WriteElementString("trustedResource", m_trustedResource.ToString());
        }

        /// <summary>
        /// Method reads the message from its Xml
        /// </summary>
        /// <param name="msgNode">the xml node for the message</param>
        protected override void OnFromXml(XmlElement msgNode)
        {
            // Let the parent class initialize its part of the message
            base.OnFromXml(msgNode);

            // Element name must match the "trustedResource" written by OnToXml for the identifier
            // to survive a round trip.
            m_trustedResource = XmlUtils.GetXmlNodeGuid(msgNode, "trustedResource");
        }
        #endregion
    }
}
