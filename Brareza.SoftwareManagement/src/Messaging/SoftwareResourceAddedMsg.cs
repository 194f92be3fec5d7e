using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.Messaging;
using Brareza.NS.Utilities;

namespace Brareza.SoftwareManagement.Messaging
{
    /// <summary>
    /// Software resource added NS message.
    /// </summary>
    [Guid("c3f6fb75-f4d2-439f-8879-d488516856b3")]
    public class SoftwareResourceAddedMsg : NSMessage
    {
        #region Members

        private Guid m_gSWResource;

        #endregion

        #region Properties

        /// <summary>
        /// Gets software resource guid.
        /// </summary>
        public Guid SoftwareResourceGuid
        {
            get { return m_gSWResource; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Serializes message to xml representation.
        /// </summary>
        /// <param name="xmlBuilder">Xml text writer.</param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // The element name must match the one OnFromXml reads, or the guid is lost in transit.
            xmlBuilder.WriteElementString("softwareResource", m_gSWResource.ToString());
        }

        /// <summary>
        /// Loads message from XmlElement.
        /// </summary>
        /// <param name="msgNode">Message XmlElement.</param>
        protected override void OnFromXml(XmlElement msgNode)
        {
            base.OnFromXml(msgNode);

            // A missing element gives Guid.Empty.
            m_gSWResource = XmlUtils.GetXmlNodeGuid(msgNode, "softwareResource", Guid.Empty);
        }

        /// <summary>
        /// Raises software resource added NS message.
        /// </summary>
        /// <param name="resourceGuid">Software resource guid.</param>
        public static void RaiseSoftwareResourceAddedMsg(Guid resourceGuid)
        {
            // Empty guids are never raised, so receivers can expect a real resource.
            if (resourceGuid == Guid.Empty)
                return;

            var msg = new SoftwareResourceAddedMsg {m_gSWResource = resourceGuid};
            msg.Raise();
        }

        #endregion
    }
}
