using System.Collections.Generic;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
    public partial class ItemHelper
    {
        // Writes the trustees (by SID) an item is shared with as <trustees><trustee sid="..."/>...</trustees>.
        public static void SerializeTrustees(XmlTextWriter xmlBuilder, IEnumerable<string> sids)
        {
            xmlBuilder.WriteStartElement("trustees");
            foreach (string sid in sids)
            {
                xmlBuilder.WriteStartElement("trustee");
                xmlBuilder.WriteAttributeString("sid", sid);
                xmlBuilder.WriteEndElement();
            }
            xmlBuilder.WriteEndElement();
        }

        // The SIDs of the item node's trustees element; null when the node has none.
        public static IEnumerable<string> DeserializeTrustees(XmlNode itemNode, bool skipEmpty)
        {
            XmlNode trusteesNode = itemNode.SelectSingleNode("trustees");
            if (trusteesNode == null)
                return null;
            var sids = new List<string>();
            foreach (XmlElement trustee in trusteesNode.SelectNodes("trustee"))
            {
                string sid = trustee.GetAttribute("sid");
                if (!skipEmpty || sid.Length > 0)
                    sids.Add(sid);
            }
            return sids;
        }
    }
}
