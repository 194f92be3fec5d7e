/*
 * Saves and restores a resource collection's item references as XML. After the inherited content,
 * OnToXml writes a collection/ItemReferences block with one ItemReference element per reference,
 * carrying its child Guid and its hint. OnFromXml rebuilds References from those same elements, so
 * the two methods must agree on element and attribute names. Errors in either direction are
 * logged, not thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Collection;
using Brareza.NS.Utilities;
using Brareza.SV.Tasks;

namespace Brareza.SV.Utilities
{
	[Guid("D970574A-2C76-4E65-91EA-0CC70CA8C4BF")]
    public class CollectionItem : ResourceCollection
    {
        public CollectionItem()
        {
        }

        protected override void OnToXml(System.Xml.XmlTextWriter xw)
        {
            string strMessage;
            try
            {
                base.OnToXml(xw);
                xw.WriteStartElement("collection");
                xw.WriteStartElement("ItemReferences");

                foreach(ItemReference itemRef in References)
                {
                    xw.WriteStartElement("ItemReference");
                    // The "B" format writes the Guid inside braces, and new Guid in OnFromXml
                    // accepts that form when reading it back.
                    xw.WriteAttributeString("guid", itemRef.ChildItemGuid.ToString("B"));
                    xw.WriteAttributeString("hint", itemRef.Hint);
                    xw.WriteEndElement();
                }

                xw.WriteEndElement();
                xw.WriteEndElement();
            }
            catch(Exception e)
            {
                strMessage = "Failed in adding the Item Reference nodes for SWMCollection in XML : " + e.Message;
                EventLog.ReportError(strMessage,"SWManagement | SWMCollectionItem | ToXml");
            }
        }
		
        protected override void OnFromXml(XmlNode xmlNode)
        {
            string strMessage;
            try
            {
                base.OnFromXml(xmlNode);

                // Old references are cleared first, so loading replaces the list rather than
                // appending to it.
                References.Clear();
                // The leading // searches the whole owning document, not just the nodes below
                // xmlNode. Matching elements anywhere in that document are therefore loaded.
                XmlNodeList nl = xmlNode.SelectNodes("//collection/ItemReferences/ItemReference");

                foreach(XmlElement element in nl)
                {
                    XmlAttribute guidAttribute;
                    XmlAttribute hintAttribute;

                    guidAttribute = element.Attributes["guid"];
                    if(guidAttribute == null)
                    {
                        // A missing or empty guid or hint stops the loop. References read before
                        // the bad element stay in References, later ones are not loaded, and the
                        // error is only logged.
                        throw new Exception("The specified xml does not contain 'guid' attribute of 'Itemreference' Node");
                    }
                    if(guidAttribute.Value.CompareTo(string.Empty) == 0)
                    {
                        throw new Exception("The specified xml does not contain valid value for 'guid' attribute of 'Itemreference' Node");
                    }

                    hintAttribute = element.Attributes["hint"];
                    if(hintAttribute == null)
                    {
                        throw new Exception("The specified xml does not contain 'hint' attribute of 'Itemreference' Node");
                    }
                    if(hintAttribute.Value.CompareTo(string.Empty) == 0)
                    {
                        throw new Exception("The specified xml does not contain valid value for 'hint' attribute of 'Itemreference' Node");
                    }

                    // new Guid throws FormatException for text that is not a Guid, which ends
                    // loading in the same way.
                    ItemReference itemRef = new ItemReference(new Guid(guidAttribute.Value), hintAttribute.Value);
                    References.Add(itemRef);
                }
            }
            catch(Exception e)
            {
                strMessage = "Failed in setting Reference members for SWMCollection : " + e.Message;
                EventLog.ReportError(strMessage, "SWManagement | SWMCollection | FromXml");
            }
        }
    }
}
