/*
 * Holds one stored item that carries a list of edit filters and round-trips that list through the
 * item's XML. Loading reads the editFilters child element into the list, and saving writes the
 * list back inside an element of the same name. Callers fetch the instance through a fixed Guid
 * rather than creating one each.
 */
using System;
using System.Collections.Generic;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.Common;
using System.Xml;
using System.Runtime.InteropServices;


namespace Brareza.AssetContractCommon.EditFilters
{
    /// <summary>
    /// Summary description for GlobalEditFilterItem.
    /// </summary>
    [Guid("caf49ab4-6d7d-4910-b893-bfbd5b7b1cb2")]
    public class GlobalEditFilterItem : Item
    {        
        /// <summary>
        /// GetSingletonItem passes this same Guid to the item loader on every call.
        /// </summary>
        public static Guid SingletonItemGuid = new Guid("{071E15D2-928D-4032-AA1C-F501C31E2F1C}");
        public static GlobalEditFilterItem GetSingletonItem(ItemLoadFlags itemLoadFlags)
        {            
            return Item.GetItem<GlobalEditFilterItem>(SingletonItemGuid, itemLoadFlags);
        }
        private List<EditFilter> m_globalFilters;
        public List<EditFilter> GlobalFilters
        {
            get { return m_globalFilters; }
            set { m_globalFilters = value; }
        }
        private string EditFiltersXmlElementName = "editFilters";
        public GlobalEditFilterItem()
            : base()
		{
		}

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            XmlNode fieldNode = itemNode.SelectSingleNode(EditFiltersXmlElementName);
            // A missing element throws rather than leaving the list null.
            if (fieldNode == null)
                throw new BrireRenException("GlobalEditFilterItem missing the editFilters node.");
            m_globalFilters = EditFilter.ListFromXml(fieldNode, true);
           
        }

        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            xmlBuilder.WriteStartElement(EditFiltersXmlElementName);
            string valStr = EditFilter.ListToXmlString(m_globalFilters);           
            // The list string is written raw, not escaped, as the child markup of editFilters.
            xmlBuilder.WriteRaw(valStr);
            xmlBuilder.WriteEndElement();
                        
        }
        protected override void OnGetCurrentContextMenu(System.Collections.Hashtable args, Brareza.NS.ItemManagement.ContextMenu contextMenu)
        {
            base.OnGetCurrentContextMenu(args, contextMenu);
        }
    }
}
