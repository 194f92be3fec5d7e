/*
 * A command that sets an item's description and can also replace its attributes. Execute loads the
 * item shallowly and returns without error if it is not found. It saves the item once with
 * attributes set to None, then sets the attributes and the description and saves again. When the
 * chosen attributes are None, the item gets back the attributes it had when loaded.
 */
using System;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;

namespace Brareza.AssetContractCommon.Frameworks.Command
{
    public class ChangeItemDescriptionCommand : ICommand
    {

        protected Guid m_ItemGuid;
        protected string m_Desc;
        protected ItemAttributes m_ItemAttr;
        
        
        /// <summary>
        /// With no attribute argument, m_ItemAttr keeps the enum's default value.
        /// </summary>
        public ChangeItemDescriptionCommand(Guid itemGuid, string desc)
        {
            m_ItemGuid = itemGuid;
            m_Desc = desc;
        }

        public ChangeItemDescriptionCommand(Guid itemGuid, ItemAttributes itemAttr, string desc)
        {
            m_ItemGuid = itemGuid;
            m_Desc = desc;
            m_ItemAttr = itemAttr;
        }


        public void Execute()
        {
            Item targetItem = Item.GetItem(m_ItemGuid, ItemLoadFlags.Shallow) as Item;

            if (targetItem == null) { return; }            
   
            ItemAttributes originalAttribute = targetItem.ItemAttributes;
            
            // The first save stores the item with no attributes, before the description changes.
            targetItem.ItemAttributes = ItemAttributes.None;

            targetItem.Save();
            
            // For example, passing ItemAttributes.None keeps the loaded attributes, while any
            // other value replaces them.
            if (m_ItemAttr == ItemAttributes.None)
            {
                targetItem.ItemAttributes = originalAttribute;
            }
            else
            {
                  targetItem.ItemAttributes = m_ItemAttr;
            }

            targetItem.Description = m_Desc;

            targetItem.Save();


        }
        
    }

}
