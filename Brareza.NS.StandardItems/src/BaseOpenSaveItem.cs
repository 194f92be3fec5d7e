using System;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Brareza.Common;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ContextManagement;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Logging;

namespace Brareza.NS.StandardItems
{
    /// <summary>
    /// An object that allows you to create open or save file dialogs.
    /// </summary>
    [Guid("FCE246F2-73F1-4731-BA5A-0AB9681194F9")]
    [Serializable]
    public abstract class BaseOpenSaveItem : ManagementItem
    {
        /// <summary>
        /// Starts as an empty list so a new item serializes an empty openSaveItems element rather
        /// than failing in the loop.
        /// </summary>
        protected IList<KeyValuePair<string, string>> m_items = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Representing a collection of file filters for open/save file dialogs.
        /// The key is the filter's description, while the value is the filter list.
        /// The filter list consists of one or more file extensions. Multiple extensions
        /// can be delimited using a semi-colon (;).
        /// </summary>
        public virtual IList<KeyValuePair<string, string>> Items
        {
            get
            {
                // The setter accepts null, so the getter recreates an empty list on demand;
                // callers never see null from Items.
                if (m_items == null)
                    m_items = new List<KeyValuePair<string, string>>();
                return m_items;
            }
            set { m_items = value; }
        }

        /// <summary>
        /// This method is used when items are to be serialized to an XML stream.
        /// </summary>
        /// <param name="xmlBuilder">The xml build to append to.</param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            // The wrapper element is written even when there are no filters, so OnFromXml always
            // finds a consistent structure.
            xmlBuilder.WriteStartElement("openSaveItems");
            foreach (KeyValuePair<string, string> item in Items)
            {
                xmlBuilder.WriteStartElement("openSaveItem");
                xmlBuilder.WriteAttributeString("text", item.Key);
                xmlBuilder.WriteAttributeString("value", item.Value);
                xmlBuilder.WriteEndElement();
            }
            xmlBuilder.WriteEndElement();

            base.OnToXml(xmlBuilder);
        }

        /// <summary>
        /// This method is used when items are to be de-serialized from an XML stream.
        /// </summary>
        /// <param name="itemNode">The XML node that contains the items attributes to deserialize from.</param>
        protected override void OnFromXml(XmlNode itemNode)
        {
            // Clearing first makes deserialization replace the filters instead of appending to any
            // already present, so loading twice gives no duplicates.
            Items.Clear();
            XmlNodeList openSaveItemNodes = itemNode.SelectNodes("openSaveItems/openSaveItem");

            foreach (XmlNode openSaveItemNode in openSaveItemNodes)
            {
                // Both attributes must be present; a missing text or value attribute makes the
                // indexer return null and Value throw.
                string text = openSaveItemNode.Attributes["text"].Value;
                string value = openSaveItemNode.Attributes["value"].Value;
                Items.Add(new KeyValuePair<string, string>(text, value));
            }

            // The base class reads its own fields after the filters, matching OnToXml, which
            // writes the filters before calling the base.
            base.OnFromXml(itemNode);
        }
    }
}
