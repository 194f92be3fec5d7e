/*
 * Carries a request to update one collection as a serializable message. The request holds the
 * collection id and three flags: force the update, include subcollections, and allow a delta
 * update. OnToXml and OnFromXml convert these four values to and from child elements of the
 * message XML. Each calls the base class first, so the inherited message fields are handled before
 * them.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.Runtime.InteropServices;

using Brareza.NS.Messaging;
using Brareza.NS.Utilities;


namespace Brareza.NS.StandardItems.Collection
{
	[Serializable]
	[Guid("20a974bf-5eeb-4281-99f0-4527115babc5")]
    public class CollectionUpdateScheduleMessage : NSMessage, ICollectionUpdateMessage
	{
		private Guid m_guidCollection = Guid.Empty;
		private bool m_bForceUpdate = false;
		/// <summary>
		/// Subcollections are included by default; the other two flags start false.
		/// </summary>
		private bool m_bUpdateSubcollections = true;
		private bool m_bEnableDeltaUpdate = false;

		public CollectionUpdateScheduleMessage()
		{
		}

		public Guid CollectionGuid
		{
			get
			{
				return m_guidCollection;
			}
			set
			{
				m_guidCollection = value;
			}
		}

		public bool ForceUpdate
		{
			get
			{
				return m_bForceUpdate;
			}
			set
			{
				m_bForceUpdate = value;
			}
		}

        public bool EnableDeltaUpdate
        {
            get
            {
                return m_bEnableDeltaUpdate;
            }
            set
            {
                m_bEnableDeltaUpdate = value;
            }
        }
        
		public bool UpdateSubCollections
		{
			get
			{
				return m_bUpdateSubcollections;
			}
			set
			{
				m_bUpdateSubcollections = value;
			}
		}

		protected override void OnFromXml(XmlElement xmlElement)
		{
			base.OnFromXml(xmlElement);
			// The guid is written in the braced "B" form, which the Guid(string) constructor
			// parses back.
			m_guidCollection = new Guid(xmlElement.SelectSingleNode("collectionGuid").InnerText);
			m_bForceUpdate = Convert.ToBoolean(XmlUtils.GetXmlNodeText(xmlElement, "forceUpdate"));
			m_bUpdateSubcollections = Convert.ToBoolean(XmlUtils.GetXmlNodeText(xmlElement, "updateSubcollections"));
            m_bEnableDeltaUpdate = Convert.ToBoolean(XmlUtils.GetXmlNodeText(xmlElement, "enableDeltaUpdate"));
        }

		protected override void OnToXml(XmlTextWriter xmlBuilder)
		{
			base.OnToXml(xmlBuilder);
			// Braced form, e.g. {…} around the usual hyphenated digits, matching what OnFromXml
			// reads.
			xmlBuilder.WriteElementString("collectionGuid", m_guidCollection.ToString("B"));
			// bool.ToString writes "True" or "False", which Convert.ToBoolean reads back without
			// regard to case.
			xmlBuilder.WriteElementString("forceUpdate", m_bForceUpdate.ToString());
			xmlBuilder.WriteElementString("updateSubcollections", m_bUpdateSubcollections.ToString());
            xmlBuilder.WriteElementString("enableDeltaUpdate", m_bEnableDeltaUpdate.ToString());
        }
	}
}
