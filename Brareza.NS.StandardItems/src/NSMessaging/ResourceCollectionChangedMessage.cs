/*
 * Announces a changed resource collection, carrying that collection's Guid and a list of further
 * collection Guids. OnToXml writes collectionGuid and a listOfCollections wrapper with one guid
 * child per entry, all in braced "B" form, which the Guid constructor in OnFromXml accepts on the
 * way back. OnFromXml reads collectionGuid, then the listOfCollections/guid children.
 */
using System.Xml;
using Brareza.Common;
using Brareza.NS.Messaging;
using System;
using System.Runtime.InteropServices;

namespace Brareza.NS.StandardItems.NSMessaging
{
    [Guid("8463FB4A-780C-4291-AF4C-D716A35F029D")]
    public class ResourceCollectionChangedMessage : NSMessage
    {
        public ResourceCollectionChangedMessage()
        {

        }

        /// <summary>
        /// The Guid of the collection that changed.
        /// </summary>
        public Guid CollectionGuid
        {
            get
            {
                return m_collectionGuid;
            }
            set
            {
                m_collectionGuid = value;
            }
        }

        /// <summary>
        /// Lst of collections that were modified.  Useful for 
        /// condition based collection changes.
        /// </summary>
        public GuidCollection ListOfCollections
        {
            get
            {
                return m_GuidCollection;
            }
            set
            {
                m_GuidCollection = value;
            }
        }

        protected override void OnFromXml(XmlElement xmlElement)
        {
            base.OnFromXml(xmlElement);
            CollectionGuid = new Guid(xmlElement.SelectSingleNode("collectionGuid").InnerText);

            //read the list of collections
            XmlNodeList nList = xmlElement.SelectNodes("listOfCollections/guid");
            foreach (XmlNode node in nList)
            {
                // Entries are appended to whatever the list already holds; the field starts as an
                // empty collection, so a fresh instance ends with exactly the Guids found in the
                // XML.
                m_GuidCollection.Add(new Guid(node.InnerText));
            }
        }

        protected override void OnToXml(System.Xml.XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
            xmlBuilder.WriteElementString("collectionGuid", CollectionGuid.ToString("B"));

            // The wrapper is written even for an empty list, and it reads back as no entries.
            xmlBuilder.WriteStartElement("listOfCollections");
            foreach (Guid guid in ListOfCollections)
            {
                xmlBuilder.WriteElementString("guid", guid.ToString("B"));
            }
            xmlBuilder.WriteEndElement();

        }

        private Guid m_collectionGuid = Guid.Empty;
        private GuidCollection m_GuidCollection = new GuidCollection();
    }
}
