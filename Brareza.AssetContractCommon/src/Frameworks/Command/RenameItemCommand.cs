using System;

using Brareza.Common;
using Brareza.Database;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems.Policies;
using Brareza.Resource;
using Brareza.NS.Security;

namespace Brareza.AssetContractCommon.Frameworks.Command
{
	/// <summary>
	/// This command renames the given item.
	/// </summary>
	public class RenameItemCommand : ICommand
	{
		/// <summary>
		/// The item ID
		/// </summary>
		protected Guid m_ItemGuid;
		/// <summary>
		/// The name.
		/// </summary>
		protected string m_Name;
        /// <summary>
        /// Item attributes
        /// </summary>
        protected ItemAttributes m_ItemAttr;

		/// <summary>
		/// Initialize a Command.
		/// </summary>
		/// <param name="itemGuid">The item id.</param>
		/// <param name="name">The new name.</param>
		public RenameItemCommand(Guid itemGuid, string name)
		{
			m_ItemGuid = itemGuid;
			m_Name = name;
		}

        /// <summary>
        /// Initialize a Command.
        /// </summary>
        /// <param name="itemGuid">The item id.</param>
        /// <param name="itemAttr">The attributes to set after renaming.</param>
        /// <param name="name">The new name.</param>
        public RenameItemCommand(Guid itemGuid, ItemAttributes itemAttr, string name)
        {
            m_ItemGuid = itemGuid;
            m_Name = name;
            m_ItemAttr = itemAttr;
        }


		/// <summary>
		/// This is an implemented method of ICommand.
		/// </summary>
		public void Execute()
		{
			// get the specified Item
            Item item = Item.GetItem(m_ItemGuid, ItemLoadFlags.Writeable) as Item;
			if (item == null)
			{
				return;
			}
            //Notes: we must clear this attribute, else it will rename failed
            ItemAttributes attr = item.ItemAttributes;
            // The attributes are cleared and saved first, because the rename fails while they are
            // set.
            item.ItemAttributes = ItemAttributes.None;
            item.Save();

            // restore the original attributes unless other attributes were given.
            if (m_ItemAttr == ItemAttributes.None)
            {
                item.ItemAttributes = attr;
            }
            else
            {
                item.ItemAttributes = m_ItemAttr;
            }
            // The new name and the attributes are written in the second save.
            item.Name = m_Name;
			item.Save();
		}
	}
}
