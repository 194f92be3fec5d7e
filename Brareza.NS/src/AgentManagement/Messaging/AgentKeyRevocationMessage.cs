using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS;
using Brareza.NS.Messaging;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;
using System.Globalization;

namespace Brareza.NS.AgentManagement.Messaging
{
    /// <summary>
    /// The message for revoking agent keys.
    /// </summary>
    [Guid("78B5C0C6-F3BA-4661-AA05-83F85BE7EFE5")]
    public class AgentKeyRevocationMessage : NSMessage
    {
        /// <summary>
        /// Stays Guid.Empty when the default constructor is used, until OnFromXml fills it from the
        /// "revokedResource" element.
        /// </summary>
        private Guid m_revokedResource = Guid.Empty;
        /// <summary>
        /// Defaults to revoked, so a message built by either constructor reports a revoked key
        /// unless State is set afterwards.
        /// </summary>
        private AgentDataProtection.AgentTrustState trustState = AgentDataProtection.AgentTrustState.AgentTrust_Revoked;

        /// <summary>
        /// Default constructor, uses a normal priority for the message.
        /// </summary>
        public AgentKeyRevocationMessage()
        {
            Priority = NSMessagePriority.Normal;
        }
        
        /// <summary>
        /// Simple constructor that takes the guid for a revoked resource.
        /// </summary>
        /// <param name="revokedResource">The identifier of the revoked resource.</param>
        public AgentKeyRevocationMessage(Guid revokedResource)
        {
            Priority = NSMessagePriority.Normal;
            m_revokedResource = revokedResource;
        }

        /// <summary>
        /// The identifier for the revoked agent.
        /// </summary>
        public Guid RevokedResource 
        {
            get
            {
                return m_revokedResource;
            }
        }

        /// <summary>
        /// Trust state carried alongside the resource; unlike RevokedResource it can be changed
        /// after construction, so the same type can report states other than revoked.
        /// </summary>
        public AgentDataProtection.AgentTrustState State
        {
            get
            {
                return this.trustState;
            }

            set
            {
                this.trustState = value;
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

            xmlBuilder.WriteElementString("revokedResource", m_revokedResource.ToString());
            // Written as the enum's integer value with the invariant culture, so OnFromXml can
            // parse it back with Convert.ToInt32 whatever the culture on either side.
            xmlBuilder.WriteElementString("trustState", ((int) this.State).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Method reads the message from its Xml
        /// </summary>
        /// <param name="msgNode">the xml node for the message</param>
        protected override void OnFromXml(XmlElement msgNode)
        {
            // Let the parent class initialize its part of the message
            base.OnFromXml(msgNode);

            // Element names read here must match those written in OnToXml exactly, or the field
            // comes back as whatever the helper yields for a missing node.
            m_revokedResource = XmlUtils.GetXmlNodeGuid(msgNode, "revokedResource");
            // Convert.ToInt32 returns 0 for a null string and throws FormatException on
            // non-numeric text; the cast does not check that the integer names a defined
            // AgentTrustState member.
            this.State = (AgentDataProtection.AgentTrustState) Convert.ToInt32(XmlUtils.GetXmlNodeText(msgNode, "trustState"));
        }
        #endregion
    }
}
