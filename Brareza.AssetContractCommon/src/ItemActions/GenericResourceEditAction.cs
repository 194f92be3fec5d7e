/*
 * Item action that carries extra edit settings: lists of data class and resource association
 * GUIDs, default field values keyed by item details GUID, and a single-item-select flag. OnFromXml
 * resets all three collections, lets the base read its own part, then fills them from child
 * elements. OnToXml writes them back in the same element shape, so a saved action reloads with the
 * same values. The action URL gets the action's own GUID appended as a query parameter, and the
 * flag decides whether the action is offered for one item or only for several.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;
using System.Text;
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.WebControls;
using Brareza.NS.StandardItems.ItemActions;

namespace Brareza.AssetContractCommon.ItemActions
{
    [Serializable]
    [System.Runtime.InteropServices.Guid("D64FAEAA-2D30-4691-944E-A1956D1A742C")]
    public class GenericResourceEditAction : GenericItemAction, IItemAction
    {
        /// <summary>
        /// Positions inside each two-element string array stored in m_defaultSelections: the field
        /// identifier first, then the default value.
        /// </summary>
        private const int constItemFieldIdentifierIndex = 0;
        private const int constItemFieldValueIndex = 1;

        private GuidCollection m_ResourceAssociationList;
        private GuidCollection m_DClassList;
        /// <summary>
        /// Keyed by the itemDetailsGuid string, and each value is a string[] { itemFieldIdentifier,
        /// value }. Only OnFromXml assigns it, so it stays null before any read.
        /// </summary>
        private Hashtable m_defaultSelections;
        /// <summary>
        /// True lets the action apply to single selections, while false limits it to selections of
        /// more than one item (see DoesItemActionApply).
        /// </summary>
        private bool m_singleItemSelect = true;

        public GenericResourceEditAction()
        {
        }

        public GuidCollection GetResourceAssociations
        {
            get
            {
                return m_ResourceAssociationList;
            }
        }

        public GuidCollection GetDClasses
        {
            get
            {
                return m_DClassList;
            }
        }

        public Hashtable GetDefaultValues
        {
            get
            {
                return m_defaultSelections;
            }
        }

        /// <summary>
        /// Flattens the defaults into name/value pairs: a key with an empty identifier stays as is,
        /// otherwise the identifier is appended after a dot. For example, key "k" with { "", "5" }
        /// gives k=5, and with { "Cost", "5" } gives k.Cost=5. It reads m_defaultSelections
        /// directly, so it needs OnFromXml to have run first.
        /// </summary>
        public NameValueCollection GetDefaultValuesString
        {
            get
            {
                NameValueCollection nvc = new NameValueCollection();
                if (m_defaultSelections.Count != 0)
                {
                    foreach (string key in m_defaultSelections.Keys)
                    {
                        string[] values = (string[])m_defaultSelections[key];
                        if (values[constItemFieldIdentifierIndex].Equals(string.Empty))
                        {
                            nvc.Add(key, values[constItemFieldValueIndex]);
                        }
                        else
                        {
                            nvc.Add(String.Format("{0}.{1}", key, values[constItemFieldIdentifierIndex]), values[constItemFieldValueIndex]);
                        }
                    }
                }
                return nvc;
            }
        }

        public bool SingleItemSelect
        {
            get
            {
                return m_singleItemSelect;
            }
            set
            {
                m_singleItemSelect = value;
            }
        }


        public override string GetItemActionUrl(Guid itemGuid)
        {
            string iaURL = base.GetItemActionUrl(itemGuid);
            return GetItemActionUrlHelper(iaURL);
        }

        public override string GetItemActionUrl(GuidCollection itemGuids)
        {
            string iaURL = base.GetItemActionUrl(itemGuids);
            return GetItemActionUrlHelper(iaURL);
        }

        /// <summary>
        /// Adds the action's Guid as itemActionGuid, joining with '&amp;' when the base URL already
        /// has a query string and with '?' otherwise. For example, "edit.aspx" becomes
        /// "edit.aspx?itemActionGuid=G" and "edit.aspx?a=1" becomes
        /// "edit.aspx?a=1&amp;itemActionGuid=G".
        /// </summary>
        private string GetItemActionUrlHelper(string iaURL)
        {
            StringBuilder sb = new StringBuilder();
            if (iaURL.IndexOf('?') != -1)
            {
                sb.AppendFormat("{0}&itemActionGuid={1}", iaURL, Guid);
            }
            else
            {
                sb.AppendFormat("{0}?itemActionGuid={1}", iaURL, Guid);
            }
            return sb.ToString();
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // Each list is written only when it exists. GUIDs use the "B" format, wrapped in
            // braces, which the Guid constructor in ParseDataClasses and ParseResourceAssociations
            // accepts.
            if (m_DClassList != null)
            {
                xmlBuilder.WriteStartElement("dataClasses");
                foreach (Guid g in m_DClassList)
                {
                    xmlBuilder.WriteStartElement("dataClass");
                    xmlBuilder.WriteAttributeString("Guid", g.ToString("B"));
                    xmlBuilder.WriteEndElement();
                }
                xmlBuilder.WriteEndElement();
            }

            if (m_ResourceAssociationList != null)
            {
                xmlBuilder.WriteStartElement("resourceAssociations");
                foreach (Guid g in m_ResourceAssociationList)
                {
                    xmlBuilder.WriteStartElement("resourceAssociation");
                    xmlBuilder.WriteAttributeString("Guid", g.ToString("B"));
                    xmlBuilder.WriteEndElement();
                }
                xmlBuilder.WriteEndElement();
            }

            if (m_defaultSelections != null)
            {
                xmlBuilder.WriteStartElement("selectedDefaults");
                foreach (string itemDetailsGuid in m_defaultSelections.Keys)
                {
                    string[] itemFieldIdentifierAndValue = (string[])m_defaultSelections[itemDetailsGuid];
                    xmlBuilder.WriteStartElement("defaultSelection");
                    xmlBuilder.WriteAttributeString("itemDetailsGuid", itemDetailsGuid);
                    xmlBuilder.WriteAttributeString("itemFieldIdentifier", itemFieldIdentifierAndValue[constItemFieldIdentifierIndex]);
                    // WriteString escapes the value, and reading it back uses InnerText, so markup
                    // characters come back unescaped.
                    xmlBuilder.WriteString(itemFieldIdentifierAndValue[constItemFieldValueIndex]);
                    xmlBuilder.WriteEndElement();
                }

                xmlBuilder.WriteEndElement();
            }

            // Written on every save as "True" or "False", both of which bool.Parse in OnFromXml
            // accepts.
            xmlBuilder.WriteStartElement("singleItemSelect");
            xmlBuilder.WriteAttributeString("value", m_singleItemSelect.ToString());
            xmlBuilder.WriteEndElement();

        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            // Creating fresh collections before reading means a reload never keeps entries from an
            // earlier read. It also leaves the properties non-null even when the XML has none of
            // these elements.
            m_ResourceAssociationList = new GuidCollection();
            m_DClassList = new GuidCollection();
            m_defaultSelections = new Hashtable();

            base.OnFromXml(itemNode);

            XmlNodeList defaults = itemNode.SelectNodes("selectedDefaults/defaultSelection");
            ParseDefaultSelections(defaults);

            XmlNodeList DClasses = itemNode.SelectNodes("dataClasses/dataClass");
            if (DClasses.Count > 0)
            {
                // Logs how many attributes the first dataClass element has, plus its Guid
                // attribute, or "0" when it has no attributes.
                EventLog.ReportInfo(String.Format("Bulk Edit Action information Dataclass count:{0} 1st dataclass entry{1}", DClasses[0].Attributes.Count, DClasses[0].Attributes.Count == 0 ? "0" : DClasses[0].Attributes["Guid"].Value.ToString()));
            }
            ParseDataClasses(DClasses);

            XmlNodeList RClasses = itemNode.SelectNodes("resourceAssociations/resourceAssociation");
            ParseResourceAssociations(RClasses);

            XmlNode singleItemSelectNode = itemNode.SelectSingleNode("singleItemSelect");
            if (singleItemSelectNode != null)
            {
                // If a singleItemSelect element has no value attribute, Attributes["value"] is
                // null and this line throws. When the element is absent, the current flag is kept,
                // which is true on a new instance.
                string value = singleItemSelectNode.Attributes["value"].Value;
                if (value != null)
                {
                    m_singleItemSelect = bool.Parse(value);
                }
            }
        }

        private void ParseDefaultSelections(XmlNodeList defaultSelections)
        {
            foreach (XmlNode defaultNode in defaultSelections)
            {
                // Both attributes are required; if either is missing, a NullReferenceException is
                // thrown here.
                string itemDetailsGuid = defaultNode.Attributes["itemDetailsGuid"].Value;
                string itemFieldIdentifier = defaultNode.Attributes["itemFieldIdentifier"].Value;
                string childXmlValue = defaultNode.InnerXml;
                string value = defaultNode.InnerText;
                // A repeated itemDetailsGuid throws ArgumentException from Hashtable.Add. The
                // stored value is InnerText, matching how OnToXml writes it.
                m_defaultSelections.Add(itemDetailsGuid, new string[] { itemFieldIdentifier, value });
            }
        }

        private void ParseDataClasses(XmlNodeList dataClasses)
        {
            foreach (XmlNode DClassNode in dataClasses)
            {
                // Each dataClass must have a Guid attribute that the Guid constructor can parse,
                // or the read ends in an exception.
                m_DClassList.Add(new Guid(DClassNode.Attributes["Guid"].Value));
            }
        }

        private void ParseResourceAssociations(XmlNodeList resourceAssociations)
        {
            foreach (XmlNode RClassNode in resourceAssociations)
            {
                m_ResourceAssociationList.Add(new Guid(RClassNode.Attributes["Guid"].Value));
            }
        }

        /// <summary>
        /// A single GUID is refused outright when SingleItemSelect is false, without asking the
        /// base.
        /// </summary>
        public override bool DoesItemActionApply(Guid itemGuid)
        {
            if (!SingleItemSelect)
            {
                return false;
            }
            return base.DoesItemActionApply(itemGuid);
        }

        /// <summary>
        /// With SingleItemSelect false, the base answer is returned only for collections of two or
        /// more GUIDs, and a one-item collection gets false. With it true, the base answer passes
        /// through unchanged.
        /// </summary>
        public override bool DoesItemActionApply(GuidCollection itemGuids)
        {
            bool retVal = base.DoesItemActionApply(itemGuids);
            if (!SingleItemSelect)
            {
                if (itemGuids.Count > 1)
                {
                    return retVal;
                }
                return false;
            }
            return retVal;
        }
    }
}
