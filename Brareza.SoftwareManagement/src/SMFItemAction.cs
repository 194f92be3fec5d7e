/*
 * Adds an optional custom size string to a generic item action and keeps it in the item's XML.
 * OnFromXml reads it from the size attribute of a customSizeString element after the base class
 * has read its own data. OnToXml writes that element only when the string is non-empty, so an
 * empty value leaves no element behind.
 */
#region using

using System;
using System.Xml;
using System.Runtime.InteropServices;
using System.Web;

using Brareza.NS.StandardItems.ItemActions;
using Brareza.SoftwareManagement.Constants;
using Brareza.NS.ItemManagement;


#endregion

namespace Brareza.SoftwareManagement
{
    [Guid("8929A436-051C-4a29-80A7-A54B97C342EA")]
    public class SMFItemAction : GenericItemAction
    {
        /// <summary>
        /// Starts empty, so a new action writes no size element until a value is set.
        /// </summary>
        protected string m_sCustomSize = string.Empty;
        public string CustomSizeString
        {
            get { return m_sCustomSize; }
            set { m_sCustomSize = value; }
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            // The bare element name in SelectSingleNode below is relative XPath, so only direct
            // children of itemNode are found.
            base.OnFromXml(itemNode);

            // custom size string
            XmlElement sizeElement = (XmlElement)itemNode.SelectSingleNode("customSizeString");
            // Both capitalisations are read, but only the lower-case element name is written.
            if (sizeElement == null)
                sizeElement = (XmlElement)itemNode.SelectSingleNode("CustomSizeString");
            // An element without a size attribute leaves the current value unchanged.
            if (sizeElement != null && sizeElement.HasAttribute("size"))
                CustomSizeString = sizeElement.GetAttribute("size");
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // custom size string
            if (!String.IsNullOrEmpty(CustomSizeString))
            {
                xmlBuilder.WriteStartElement("customSizeString");
                xmlBuilder.WriteAttributeString("size", CustomSizeString);
                xmlBuilder.WriteEndElement();
            }
        }
    }
}
