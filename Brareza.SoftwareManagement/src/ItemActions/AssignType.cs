/*
 * Item action that applies only to software component items and, on callback, asks the console to
 * refresh the current tree node. Single-item calls are wrapped in a one-element collection and
 * forwarded to the collection overloads, so both paths share the same checks.
 */
using Brareza.Common;
using Brareza.NS.ItemManagement;
using Brareza.SoftwareManagement.Resources;
using System;
using System.Xml;

namespace Brareza.SoftwareManagement.ItemActions
{
    [Serializable]
    [System.Runtime.InteropServices.GuidAttribute("784b932a-8dfb-4b0a-ad6e-7b0eb75f7044")]
    public class AssignType : SMFItemAction, IItemAction, IItemActionCallback
    {
        protected override void OnToXml(XmlTextWriter xmlBuilder)
        {
            base.OnToXml(xmlBuilder);
        }

        protected override void OnFromXml(XmlNode itemNode)
        {
            base.OnFromXml(itemNode);
        }

        public override bool DoesItemActionApply(Guid itemGuid)
        {
            GuidCollection guids = new GuidCollection();
            guids.Add(itemGuid);
            return DoesItemActionApply(guids);
        }

        /// <summary>
        /// An empty collection returns true. Guids that do not resolve to an item are skipped
        /// rather than rejected, so only a resolvable item of another type makes the action
        /// inapplicable.
        /// </summary>
        public override bool DoesItemActionApply(GuidCollection itemGuids)
        {
            //if multiselect is disabled and we have more than one item in the selection
            if ((MultiItemEnabled == false) && (itemGuids.Count > 1 ) )
            {
                return false;
            }

            foreach (Guid itemGuid in itemGuids)
            {
                IItem theItem;
                //Ensure that all selected items are software components
                if (Item.TryGetItem<IItem>(itemGuid, out theItem))
                {
                    // This is an exact match on the type's Guid, so a derived type with its own
                    // Guid fails the check.
                    Guid itemType = theItem.GetType().GUID;
                    if (typeof(SoftwareComponentResource).GUID != itemType)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        #region IItemActionCallback methods
        public Guid OnItemActionCallback(GuidCollection itemGuids, string data)
        {
            // Neither the data string nor the selection is used; the result only tells the caller
            // to refresh the current tree node.
            return Item.RefreshCurrentTreeNode;
        }        
        public Guid OnItemActionCallback(Guid itemGuid, string data)
        {
            GuidCollection guids = new GuidCollection();
            guids.Add(itemGuid);
            return OnItemActionCallback(guids, data);
        }
        #endregion
    }
}
