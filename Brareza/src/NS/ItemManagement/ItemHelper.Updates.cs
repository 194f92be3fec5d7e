using System;
using System.Xml;

namespace Brareza.NS.ItemManagement
{
    public partial class ItemHelper
    {
        // Applies a product's item updates: each child element names an item by its guid attribute, and each of its child elements is one update the item applies (IItemUpdate) before it is saved. A null node updates nothing.
        public static void ImportItemUpdateNodes(XmlElement updatesNode)
        {
            if (updatesNode == null)
                return;
            foreach (XmlNode itemNode in updatesNode.ChildNodes)
            {
                if (itemNode.NodeType != XmlNodeType.Element)
                    continue;
                IItemUpdate item = Item.GetItem(new Guid(((XmlElement)itemNode).GetAttribute("guid")), ItemLoadFlags.Writeable) as IItemUpdate;
                if (item == null)
                    continue;
                foreach (XmlNode update in itemNode.ChildNodes)
                    if (update.NodeType == XmlNodeType.Element)
                        item.UpdateItem((XmlElement)update);
                ((IItem)item).Save();
            }
        }

        [Obsolete("5_5 items are no longer supported.")]
        public static void ImportItemTemplateConversionNodes(XmlNodeList nodes)
        {
            RefuseLegacyConversions(nodes);
        }

        [Obsolete("5_5 items are no longer supported.")]
        public static void ImportItemTypeConversionNodes(XmlNodeList nodes)
        {
            RefuseLegacyConversions(nodes);
        }

        [Obsolete("5_5 items are no longer supported.")]
        public static void ImportItemInstanceConversionNodes(XmlNodeList nodes)
        {
            RefuseLegacyConversions(nodes);
        }

        // Conversions of 5_5 items are not supported: a descriptor that declares any fails, one without them passes.
        private static void RefuseLegacyConversions(XmlNodeList nodes)
        {
            if (nodes != null && nodes.Count > 0)
                throw new NotSupportedException("5_5 item conversions are not supported.");
        }
    }
}
