/*
 * Carries the Guid of a created notification policy in XML. OnToXml writes it after the base
 * content as a braced notificationPolicyGuid element, and OnFromXml reads the same element back
 * after the base fields, so the two element names must stay in step.
 */
using System.Xml;
using Brareza.Common;
using Brareza.NS.Messaging;
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.NSMessaging
{
    [Guid("B5CDE703-A855-4d0e-9A28-42F3F376EE3B")]
    public class NotificationPolicyCreatedMessage : NSMessage
    {
        public NotificationPolicyCreatedMessage()
        {

        }

        /// <summary>
        /// The Guid of the notification policy that was created.
        /// </summary>
        public Guid NotificationPolicyGuid
        {
            get
            {
                return m_NPGuid;
            }
            set
            {
                m_NPGuid= value;
            }
        }

        protected override void OnFromXml(XmlElement xmlElement)
        {
            base.OnFromXml(xmlElement);
            // A missing element makes SelectSingleNode return null, so the InnerText access
            // throws.
            m_NPGuid = new Guid(xmlElement.SelectSingleNode("notificationPolicyGuid").InnerText);
        }

        protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            xmlBuilder.WriteElementString("notificationPolicyGuid", m_NPGuid.ToString("B"));
        }

        private Guid m_NPGuid = Guid.Empty;
    }
}
