using System;
using System.Xml;

using Brareza.NS.ItemManagement;
using Brareza.NS.Installation.Processors;
using Brareza.NS.Installation.Bulk.Installers.Core.Item.Specialized;

namespace Brareza.NS.Installation.Bulk.Installers.Core.Item.Specialized
{
    public class DefaultResourceTypeInstaller : ItemMappedTableBulkInstaller
    {
        #region Class Intialization
        public DefaultResourceTypeInstaller(XmlNode mapping)
            : base(mapping)
        {
        }
        public DefaultResourceTypeInstaller(XmlNode mapping, Tree<ItemMappedTableBulkInstaller>.TreeNode parentNode)
            : base(mapping, parentNode)
        {
        }
        #endregion Class Intialization

        /// <summary>
        /// Sets the item attributes of the scope collection depending on the default value in the resource type node.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnDescendentNotification(DescendentNotificationEventArgs args)
        {
            if (args.DataType == typeof(ResourceTypeInstaller.MappedResourceTypeScopeCollection))
            {
                ModifyItemAttributes(args);
            }
            // The base call runs for every notification, including the ones that are modified
            // here.
            base.OnDescendentNotification(args);
        }

        /// <summary>
        /// This method sets the ItemAttributes on the scope collection node depending on the default node in the XML tree.
        /// If default is true, the attributes are masked with the complement of Normal, with the lowest bit toggled.
        /// If default is not true, the Hidden attribute is added.
        /// </summary>
        /// <param name="args"></param>
        private static void ModifyItemAttributes(DescendentNotificationEventArgs args)
        {
            // The "as" cast yields null only for another type. The DataType check in
            // OnDescendentNotification keeps that from happening here.
            ResourceTypeInstaller.MappedResourceTypeScopeCollection resourceTypeScopecollection = args.Data as ResourceTypeInstaller.MappedResourceTypeScopeCollection;
            XmlNode defaultValue = resourceTypeScopecollection.ResourceTypeNode.SelectSingleNode("default");
            if (defaultValue != null)
            {
                bool isDefault = false;
                // A missing or unparsable value leaves isDefault false, so the scope collection is
                // marked Hidden.
                bool.TryParse(defaultValue.InnerText, out isDefault);

                XmlNode attributes = resourceTypeScopecollection.ScopeCollectionNode.SelectSingleNode("itemAttributes");
                if( attributes != null)
                {
                    // Enum.Parse ignores case and accepts comma-separated flag names. Empty or
                    // unknown text throws, and the exception aborts this notification.
                    Brareza.NS.ItemManagement.ItemAttributes setAttributes = (Brareza.NS.ItemManagement.ItemAttributes)Enum.Parse(typeof(Brareza.NS.ItemManagement.ItemAttributes), attributes.InnerText, true);
                    Brareza.NS.ItemManagement.ItemAttributes normalAttribute = ItemAttributes.Normal;
                    if (isDefault)
                    {
                        // The mask is the complement of Normal with bit 0 flipped, so every bit
                        // set in Normal is cleared except bit 0. If Normal is 0x1, bit 0 stays set
                        // in the mask and the line changes nothing.
                        setAttributes = (Brareza.NS.ItemManagement.ItemAttributes)((int)setAttributes & (~(int)normalAttribute ^ 1));
                    }
                    else
                    {
                        setAttributes |= Brareza.NS.ItemManagement.ItemAttributes.Hidden;
                    }
                    // The "g" format writes flag names separated by commas, and the Parse call
                    // above reads that form back.
                    attributes.InnerText = Enum.Format(typeof(Brareza.NS.ItemManagement.ItemAttributes), setAttributes, "g");
                }
            }
        }
    }
}
