using System;
using System.Xml;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.Resource.StandardResources;


namespace Brareza.NS.StandardItems.ItemActions
{
    /// <summary>
    /// This class is just another custom item action for setting the state of a ResourceItem.
    /// 
    /// This is intended to be an example of item action implementation that can be used 
    /// when a 'Generic' item action is not sufficient.
    /// </summary>
    [Guid("5DE62A43-A5DD-4ffa-A883-20017F301D8A")]
    [Serializable]
    public class SetFixedAssetStateItemAction : GenericItemAction, IItemAction, IItemActionCallback
    {
        private Guid m_StateResourceGuid = Guid.Empty;
        
        public SetFixedAssetStateItemAction()
        {
        }

        public Guid StateResourceGuid
        {
            get
            {
                return m_StateResourceGuid;
            }
        }

        /// <summary>
        /// Save item to XML
        /// </summary>
        /// <param name="xmlBuilder"></param>
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);

            // An empty guid is not written, and OnFromXml then throws on the missing element, so
            // an unset action cannot round-trip.
            if (m_StateResourceGuid != Guid.Empty)
            {
                xmlBuilder.WriteStartElement("stateResourceGuid");
                xmlBuilder.WriteString(m_StateResourceGuid.ToString());
                xmlBuilder.WriteEndElement();
            }

        }

        /// <summary>
        /// Serialize object from XML
        /// </summary>
        /// <param name="itemNode"></param>
        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);

            // Find all elements that need to be populated
            XmlNode subNode = null;

            subNode = itemNode.SelectSingleNode("stateResourceGuid");
            // Both element casings are accepted on read, while writing always uses the lower-case
            // form.
            if (subNode == null)
                subNode = itemNode.SelectSingleNode("StateResourceGuid");

            if (null == subNode)
                throw new BrireRenException("Xml for SetAssetStateItemAction is invalid. Failed to find StateResourceGuid in Item's Xml.");

            m_StateResourceGuid = new Guid(subNode.InnerText);
        }

        #region IItemActionCallback Members

        /// <summary>
        /// A Collection of Guids received from IItemAction call
        /// </summary>
        /// <param name="itemGuids"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public Guid OnItemActionCallback(Brareza.Common.GuidCollection itemGuids, string data)
        {
            // Stops at the first guid that is not a fixed asset; assets earlier in the list keep
            // their new state.
            foreach (Guid itemGuid in itemGuids)
            {
                // get the item
                FixedAssetResource fixedAssetResource = Item.GetItem(itemGuid, ItemLoadFlags.Default) as FixedAssetResource;

                if (fixedAssetResource == null)
                {
                    throw new BrireRenException(string.Format("The supplied Guid ({0}) is not a valid FixedAssetResource.", itemGuid)); 
                }

                fixedAssetResource.AssetState = m_StateResourceGuid;
            }

            return Item.RefreshCurrentTreeNode;
        }

        /// <summary>
        /// The single-item overload wraps the guid in a collection so both paths share the same
        /// checks.
        /// </summary>
        public Guid OnItemActionCallback(Guid itemGuid, string data)
        {
            Brareza.Common.GuidCollection itemGuids = new Brareza.Common.GuidCollection();
            itemGuids.Add(itemGuid);
            return OnItemActionCallback(itemGuids, data);
        }


        #endregion
    }
}
